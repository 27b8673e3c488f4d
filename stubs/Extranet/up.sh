#!/bin/bash
# Stand-in for the vendor's Extranet update web service: extranet_server.py (python3, stdlib) on
# 127.0.0.1:8090, answering from $UPDATES_DIR/catalogue/*.txt (default /tmp/melvivik-updates;
# format in extranet_server.py) with the FTP coordinates of stubs/Ftp (127.0.0.1, user "update",
# password "update"; FTP_USER / FTP_PASSWORD override them). Run as root; returns when ready.
set -u
UPDATES_DIR="${UPDATES_DIR:-/tmp/melvivik-updates}"
RUN="$UPDATES_DIR/run"
[ -x /usr/bin/python3 ] || {
  apt-get update -qq && DEBIAN_FRONTEND=noninteractive apt-get install -y -qq python3 >/dev/null || exit 1; }
mkdir -p "$UPDATES_DIR/catalogue" "$UPDATES_DIR/ftp" "$RUN"
if [ -f "$RUN/extranet.pid" ] && kill -0 "$(cat "$RUN/extranet.pid")" 2>/dev/null; then exit 0; fi
setsid /usr/bin/python3 "$(dirname "$0")/extranet_server.py" "$UPDATES_DIR" "${FTP_USER:-update}" "${FTP_PASSWORD:-update}" \
  >"$RUN/extranet.log" 2>&1 </dev/null &
echo $! >"$RUN/extranet.pid"
for _ in $(seq 50); do
  (exec 3<>/dev/tcp/127.0.0.1/8090) 2>/dev/null && { echo "Extranet stand-in on http://127.0.0.1:8090/, catalogue $UPDATES_DIR/catalogue"; exit 0; }
  sleep 0.2
done
echo "Extranet stand-in did not start, see $RUN/extranet.log" >&2
exit 1
