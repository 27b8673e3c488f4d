#!/bin/bash
# Stops the FTP stand-in that up.sh started (by its pid file).
PID_FILE="${UPDATES_DIR:-/tmp/melvivik-updates}/run/ftp.pid"
[ -f "$PID_FILE" ] && kill "$(cat "$PID_FILE")" 2>/dev/null
rm -f "$PID_FILE"
exit 0
