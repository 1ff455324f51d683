# Shared by the tool stand-ins. The program hands them Windows paths, quoted, so each arrives whole
# with its backslashes; restore turns those into slashes and drops the space before the next flag.


def restore(path):
    return path.replace("\\", "/").strip()
