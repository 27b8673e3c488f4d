#!/bin/bash
# Installs what is missing (Debian packages, as root), builds the solution, starts the stand-ins,
# runs the tests under Mono and Xvfb, stops the stand-ins and ends with "N passed, N failed".
set -u
cd "$(dirname "$0")/.."
PKGS="mono-devel libgdiplus xvfb xauth xdotool"
missing=""
for p in $PKGS; do dpkg -s "$p" >/dev/null 2>&1 || missing="$missing $p"; done
if [ -n "$missing" ]; then
  apt-get update -qq && DEBIAN_FRONTEND=noninteractive apt-get install -y -qq $missing >/dev/null || exit 1
fi
dotnet build MelviVik.slnx -nologo -v q || exit 1
# one run at a time on this machine: the stand-ins take fixed loopback addresses
exec 9>/tmp/melvivik-tests.lock; flock 9
export MONO_IOMAP=all
# No X input method: Mono's XIM filters, used by the UI threads of the program and of the tests at
# once in one process, crashed the test host in XFilterEvent.
export MONO_WINFORMS_XIM_STYLE=disabled
export PUBLIC="$(mktemp -d)"
# Mono's file dialog opens on the desktop folder and stops at a message box when it is missing.
export XDG_DESKTOP_DIR="$PUBLIC"
[ -x stubs/start.sh ] && { stubs/start.sh 9>&- || exit 1; trap 'stubs/stop.sh' EXIT; }
export LD_PRELOAD=/tmp/melvivik-checker/ptyserial.so   # Checker stand-in (stubs/Checker/up.sh): Mono opens its pty as a serial port
LOG="$(mktemp)"
timeout 3600 xvfb-run -a dotnet test tests/Tests.csproj --no-build --logger "console;verbosity=normal" 2>&1 | tee "$LOG"
rc=${PIPESTATUS[0]}
passed=$(grep -oE 'Passed: +[0-9]+' "$LOG" | grep -oE '[0-9]+' | tail -1)
failed=$(grep -oE 'Failed: +[0-9]+' "$LOG" | grep -oE '[0-9]+' | tail -1)
echo "${passed:-0} passed, ${failed:-0} failed"
[ -n "$passed" ] && [ "${failed:-0}" = 0 ] && [ "$rc" = 0 ]
