#!/bin/bash
# Builds everything and runs the tests under their own Xvfb, with the domain stand-in started;
# prints "N passed, N failed" and exits non-zero on any failure.
cd "$(dirname "$0")"
export MONO_REGISTRY_PATH="$PWD/.registry-tests"
rm -rf "$MONO_REGISTRY_PATH"
. stubs/env.sh
stubs/domain.sh start || { echo "0 passed, 1 failed (domain stand-in did not start)"; exit 1; }
exec 3> /tmp/xvfb-display.$$
Xvfb -displayfd 3 -screen 0 1024x768x24 -nolisten tcp & xvfb=$!
for i in $(seq 1 50); do [ -s /tmp/xvfb-display.$$ ] && break; sleep 0.1; done
export DISPLAY=":$(cat /tmp/xvfb-display.$$)"
dotnet test tests/InstallWindowsService.Tests 2>&1 | tee /tmp/test.$$.log
rc=${PIPESTATUS[0]}
kill $xvfb; rm -f /tmp/xvfb-display.$$
line=$(grep -E "^(Passed|Failed)!" /tmp/test.$$.log | tail -1)
passed=$(echo "$line" | sed -n 's/.*Passed: *\([0-9]*\).*/\1/p')
failed=$(echo "$line" | sed -n 's/.*Failed: *\([0-9]*\).*/\1/p')
failed=${failed:-1}
# A test host that crashed leaves the tests it did not run uncounted: count the crash as a failure.
grep -q "Test Run Aborted" /tmp/test.$$.log && failed=$((failed + 1))
echo "${passed:-0} passed, $failed failed"
rm -f /tmp/test.$$.log
exit $rc
