#!/bin/bash
# Builds the program, the stand-ins of stubs/ and the tests, runs the tests under Xvfb and ends
# with the line "N passed, N failed"; exits 1 when a test fails.
cd "$(dirname "$0")/.." || exit 1
make -C stubs || exit 1
dotnet build tests/AppTests || exit 1
root=$PWD
log=$(mktemp)
export LD_LIBRARY_PATH=$root/stubs LD_PRELOAD=$root/stubs/ptyfix.so MONO_IOMAP=all
(cd tests/AppTests/bin/Debug/net48 && exec setsid xvfb-run -a mono xunit.console.exe AppTests.dll -noappdomain -verbose) > "$log" 2>&1 &
runner=$!
# Mono can stay up after the runner is done (the tests' hidden windows): the summary is the end.
for _ in $(seq 1 900); do
    grep -aq "Total: " "$log" || ! kill -0 $runner 2>/dev/null && break
    sleep 2
done
sleep 3
pkill -9 -s "$(ps -o sid= -p $runner 2>/dev/null | tr -d ' ')" 2>/dev/null
kill -9 $runner 2>/dev/null
grep -av "^[0-9]$" "$log"
summary=$(grep -a "Total: " "$log" | tail -1)
rm -f "$log"
total=$(sed -E 's/.*Total: ([0-9]+).*/\1/' <<< "$summary")
errors=$(sed -E 's/.*Errors: ([0-9]+).*/\1/' <<< "$summary")
failed=$(sed -E 's/.*Failed: ([0-9]+).*/\1/' <<< "$summary")
skipped=$(sed -E 's/.*Skipped: ([0-9]+).*/\1/' <<< "$summary")
if [ -z "$summary" ]; then echo "0 passed, 1 failed"; exit 1; fi
echo "$((total - errors - failed - skipped)) passed, $((failed + errors)) failed"
[ "$((failed + errors))" -eq 0 ]
