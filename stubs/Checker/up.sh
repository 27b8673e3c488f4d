#!/bin/bash
# Starts the stand-in for the Checker on a serial port (see checker.py): socat makes a pty pair,
# checker.py answers on the device end, and the program's end is the serial port
#   /dev/ttyUSB-checker   (so SerialPort.GetPortNames and the program's port list name it;
#                          the saved port setting Input_CheckerCOMPort_DefaultValue may name it too)
# Mono's SerialPort.Open fails on a pty ("Inappropriate ioctl for device") unless the program
# (and so the test process) runs with the shim this script builds:
#   export LD_PRELOAD=/tmp/melvivik-checker/ptyserial.so
# The stand-in's state (EEPROM, firmware version, ...) is /tmp/melvivik-checker/state.
set -e
cd "$(dirname "$0")"
DIR=/tmp/melvivik-checker
PORT=/dev/ttyUSB-checker
missing=""
for p in socat gcc libc6-dev python3; do dpkg -s "$p" >/dev/null 2>&1 || missing="$missing $p"; done
if [ -n "$missing" ]; then
  apt-get update -qq && DEBIAN_FRONTEND=noninteractive apt-get install -y -qq $missing >/dev/null
fi
bash down.sh
mkdir -p "$DIR"
rm -f "$DIR/state"
gcc -shared -fPIC -O2 -o "$DIR/ptyserial.so" ptyserial.c -ldl
socat pty,raw,echo=0,link="$PORT" pty,raw,echo=0,link="$DIR/ttyDEVICE" >"$DIR/socat.log" 2>&1 &
echo $! >"$DIR/socat.pid"
for i in $(seq 50); do [ -e "$PORT" ] && [ -e "$DIR/ttyDEVICE" ] && break; sleep 0.1; done
python3 checker.py "$DIR" "$PORT" >"$DIR/checker.log" 2>&1 &
echo $! >"$DIR/checker.pid"
for i in $(seq 50); do [ -e "$DIR/state" ] && exit 0; sleep 0.1; done
echo "Checker stand-in did not start" >&2
exit 1
