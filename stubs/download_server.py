#!/usr/bin/env python3
# Stand-in for TalveTix's download server. Makes one sample zip for each package name that
# InstallData.GetName gives, then serves them on 127.0.0.1 with python3's http.server, which
# answers HEAD with Content-Length and Last-Modified as TimeStampManager and DownloadForm need.
#
#   python3 stubs/download_server.py PORT [PACKAGES_FOLDER] [TALVETIX_BUILD_FOLDER]
#
# TalveTix.zip holds TalveTix.exe and TalveTixDLL.dll from the build folder; a program's zip holds
# a placeholder NAME/NAME.exe; a data folder's zip holds one small text file.
import os, sys, zipfile

HERE = os.path.dirname(os.path.abspath(__file__))
PROGRAMS = ["TorriNor2025", "TorriNor2026", "TsConnect2025", "TeklaConnect", "TorriNorScript2025"]
DATA = ["Reports", "Scripts", "Samples", "Profiles"]

port = sys.argv[1]
out = os.path.abspath(sys.argv[2] if len(sys.argv) > 2 else os.path.join(HERE, "packages"))
build = sys.argv[3] if len(sys.argv) > 3 else os.path.join(HERE, "..", "TalveTix", "bin", "Debug", "net48")
os.makedirs(out, exist_ok=True)

with zipfile.ZipFile(os.path.join(out, "TalveTix.zip"), "w") as z:
    for f in ("TalveTix.exe", "TalveTixDLL.dll"):
        z.write(os.path.join(build, f), "TalveTix/" + f)
for name in PROGRAMS:
    with zipfile.ZipFile(os.path.join(out, name + ".zip"), "w") as z:
        z.writestr(f"{name}/{name}.exe", f"placeholder for {name}\n")
for name in DATA:
    with zipfile.ZipFile(os.path.join(out, name + ".zip"), "w") as z:
        z.writestr(f"{name}/{name.lower()}.txt", f"sample {name}\n")

os.execvp(sys.executable, [sys.executable, "-m", "http.server", port, "--bind", "127.0.0.1", "--directory", out])
