#!/bin/bash
# Starts the setup program under Mono: the install wizard, or the updater once the service is
# registered. It builds first and starts the domain stand-in. Arguments go to the program (e.g. "InstallByProgram 1"). Without a display it runs
# under its own Xvfb on :99 (screenshots: DISPLAY=:99 import -window root shot.png).
cd "$(dirname "$0")"
dotnet build src -nologo -v q > /tmp/setup-build.log 2>&1 || { cat /tmp/setup-build.log; exit 1; }
stubs/domain.sh start || exit 1
. stubs/env.sh
if [ -z "$DISPLAY" ]; then
    Xvfb :99 -screen 0 1024x768x24 -nolisten tcp & xvfb=$!
    export DISPLAY=:99
    sleep 1
fi
mono src/bin/Debug/net48/InstallWindowsService.exe "$@"
rc=$?
[ -n "$xvfb" ] && kill $xvfb
exit $rc
