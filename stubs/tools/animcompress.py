#!/usr/bin/env python3
# Stand-in for the animation compressor, which can't be had here. `-anim=IN -out=OUT
# [-compressionrules RULES]` rounds each curve value of IN to the rules' tolerance (0.01 unless
# RULES holds tolerance=N) and writes OUT.
import os, re, sys
from monopaths import restore

args = [a.replace("\\", "/") for a in sys.argv[1:]]
options = dict(a.split("=", 1) for a in args if a.startswith("-") and "=" in a)
rules = args[args.index("-compressionrules") + 1] if "-compressionrules" in args else ""
source, target = restore(options.get("-anim", "")), restore(options.get("-out", ""))
if not os.path.isfile(source) or not target:
    print("compressor stand-in: missing input " + source)
    sys.exit(1)
match = re.search(r"tolerance=([0-9.]+)", rules)
tolerance = float(match.group(1)) if match else 0.01
out = ["# compressed, tolerance %g, rules %s" % (tolerance, rules or "default")]
for line in open(source).read().splitlines():
    if line.startswith("curve ") and ":" in line:
        name, values = line.split(":", 1)
        line = name + ": " + " ".join("%g" % (round(float(v) / tolerance) * tolerance) for v in values.split())
    if not line.startswith("# compressed"):
        out.append(line)
open(target, "w").write("\n".join(out) + "\n")
print("compressor stand-in: wrote " + target)
