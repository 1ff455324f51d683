#!/usr/bin/env python3
# Stand-in for Ragebuilder, which can't be had here. `SCRIPT.rbs ... -build B -shader S -shaderdb D`
# runs the script's set_platform, start_build, load_clip and save_clip_dictionary; the dictionary
# holds the platform and each loaded clip with its anim.
import os, re, sys
from monopaths import restore

args = [a.replace("\\", "/") for a in sys.argv[1:]]
for flag in ("-build", "-shader", "-shaderdb"):
    if flag not in args or not os.path.isdir(args[args.index(flag) + 1]):
        print("Ragebuilder stand-in: missing folder for " + flag)
        sys.exit(1)
if args:
    args[0] = restore(args[0])
if not args or not os.path.isfile(args[0]):
    print("Ragebuilder stand-in: missing script")
    sys.exit(1)
platform, clips = None, []
for line in open(args[0]):
    call = re.search(r"(\w+)\(\s*(?:\"((?:[^\"\\]|\\.)*)\")?", line)
    if not call:
        continue
    name, text = call.group(1), (call.group(2) or "").replace("\\\\", "\\").replace("\\", "/")
    if name == "set_platform":
        platform = text
    elif name == "load_clip":
        if not os.path.isfile(text):
            print("Ragebuilder stand-in: missing clip " + text)
            sys.exit(1)
        anim = os.path.splitext(text)[0] + ".anim"
        clips.append((text, open(text).read(), open(anim).read() if os.path.isfile(anim) else ""))
    elif name == "save_clip_dictionary":
        with open(text, "w") as out:
            out.write("clip dictionary for %s\n" % platform)
            for path, clip, anim in clips:
                out.write("== %s\n%s== anim\n%s" % (os.path.basename(path), clip, anim))
        print("Ragebuilder stand-in: wrote " + text)
