# Shared by the tool stand-ins. Mono hands a process its arguments parsed like a POSIX shell's, so
# a backslash outside quotes escapes the next character: the program's DIR\NAME arrives as DIRNAME
# and DIR\ followed by a space ends with that space. restore puts the separator back.
import os


def restore(path):
    path = path.replace("\\", "/").strip()
    if os.path.exists(path):
        return path
    for i in range(len(path) - 1, 0, -1):
        if path[i - 1] != "/" and path[i] != "/" and os.path.isdir(path[:i]):
            return path[:i] + "/" + path[i:]
    return path
