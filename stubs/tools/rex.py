#!/usr/bin/env python3
# Stand-in for Rex, which can't be had here. `-outputdir=DIR\ -input=NAME.animset` writes DIR/NAME.anim
# (the animset's curves) and DIR/NAME.clip (a clip in the plain XML form the MClip stand-in reads).
import os, re, sys
from monopaths import restore

options = dict(re.findall(r"(-outputdir|-input)=(.*?)(?=-outputdir=|-input=|$)", " ".join(sys.argv[1:])))
source, outdir = restore(options.get("-input", "")), restore(options.get("-outputdir", ""))
if not os.path.isfile(source) or not os.path.isdir(outdir):
    print("Rex stand-in: missing input %s or output folder %s" % (source, outdir))
    sys.exit(1)
name = os.path.splitext(os.path.basename(source))[0]
curves = [l.split(" curve ", 1)[1] for l in open(source).read().splitlines() if " curve " in l]
open(os.path.join(outdir, name + ".anim"), "w").write("".join("curve mouth_open: %s\n" % c for c in curves))
open(os.path.join(outdir, name + ".clip"), "w").write(
    '<Clip>\n  <Property name="AnimName">\n    <Attribute name="AnimName" type="string">%s.anim</Attribute>\n  </Property>\n</Clip>\n' % name)
print("Rex stand-in: wrote %s.anim and %s.clip" % (name, name))
