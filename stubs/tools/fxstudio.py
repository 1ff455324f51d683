#!/usr/bin/env python3
# Stand-in for FaceFX Studio, which can't be had here. `-exec SCRIPT.fxl` runs the script's lines:
# loadActor, analyze (a mouth-open curve from the audio's loudness, 30 frames a second), saveActor,
# fgcollapse (writes ACTOR-FG_collapsed.facefx), closeActor, select, animSet -export GROUP -to FILE.
import array, math, os, shlex, sys, wave


def fail(message):
    print("FxStudio stand-in: " + message)
    sys.exit(1)


def need(path):
    if not os.path.isfile(path):
        fail("missing input " + path)
    return path


def analyze(audio):
    with wave.open(need(audio)) as w:
        if w.getsampwidth() != 2:
            fail("only 16-bit PCM is analysed: " + audio)
        samples = array.array("h", w.readframes(w.getnframes()))[::w.getnchannels()]
        step = max(1, w.getframerate() // 30)
    frames = [samples[i:i + step] for i in range(0, len(samples), step)]
    rms = [math.sqrt(sum(s * s for s in f) / len(f)) / 32768.0 for f in frames]
    top = max(rms + [1e-9])
    return " ".join("%.3f" % (v / top) for v in rms)


def main(argv):
    if len(argv) != 2 or argv[0] != "-exec":
        fail("usage: -exec SCRIPT.fxl")
    actor, selected = None, None
    for line in open(need(argv[1].replace("\\", "/"))):
        words = shlex.split(line.replace("\\", "/").strip().rstrip(";"))
        if not words:
            continue
        command, options = words[0], dict(zip(words[1::2], words[2::2]))
        if command == "loadActor":
            actor = open(need(options["-file"])).read().splitlines()
        elif actor is None:
            fail(command + " with no actor loaded")
        elif command == "analyze":
            actor.append("group %s audio %s curve %s" % (options["-group"], options["-au"], analyze(options["-au"])))
        elif command == "saveActor":
            open(options["-file"], "w").write("\n".join(actor) + "\n")
        elif command == "fgcollapse":
            source = need(options["-file"])
            collapsed = [l for l in open(source).read().splitlines() if l.startswith("group ")]
            open(source[:-len(".facefx")] + "-FG_collapsed.facefx", "w").write("\n".join(collapsed) + "\n")
        elif command == "closeActor":
            actor = None
        elif command == "select":
            selected = options["-names"]
        elif command == "animSet":
            group = options["-export"]
            if group != selected:
                fail("group %s is not selected" % group)
            lines = [l for l in actor if l.startswith("group %s " % group)]
            if not lines:
                fail("no group " + group)
            open(options["-to"], "w").write("\n".join(lines) + "\n")
        else:
            fail("unknown command " + command)
    print("FxStudio stand-in: ran " + argv[1])


main(sys.argv[1:])
