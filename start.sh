#!/bin/bash
# Starts the setup program under Mono: the install wizard, or the updater once the service is
# registered. Arguments go to the program (e.g. "InstallByProgram 1"). Without a display it runs
# under its own Xvfb on :99 (screenshots: DISPLAY=:99 import -window root shot.png).
cd "$(dirname "$0")"
. stubs/env.sh
if [ -z "$DISPLAY" ]; then
    Xvfb :99 -screen 0 1024x768x24 -nolisten tcp & xvfb=$!
    export DISPLAY=:99
    sleep 1
fi
mono build/InstallWindowsService.exe "$@"
rc=$?
[ -n "$xvfb" ] && kill $xvfb
exit $rc
