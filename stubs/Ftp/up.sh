#!/bin/bash
# Stand-in for the vendor's FTP update server: python3-pyftpdlib on 127.0.0.1:21 serving
# $UPDATES_DIR/ftp (default /tmp/melvivik-updates/ftp) to user "update", password "update"
# (FTP_USER / FTP_PASSWORD override them; stubs/Extranet hands the same values out).
# Put image files under $UPDATES_DIR/ftp/<filePath>/<fileName>. Run as root; returns when ready.
set -u
UPDATES_DIR="${UPDATES_DIR:-/tmp/melvivik-updates}"
RUN="$UPDATES_DIR/run"
dpkg -s python3-pyftpdlib >/dev/null 2>&1 || {
  apt-get update -qq && DEBIAN_FRONTEND=noninteractive apt-get install -y -qq python3-pyftpdlib >/dev/null || exit 1; }
mkdir -p "$UPDATES_DIR/ftp" "$RUN"
if [ -f "$RUN/ftp.pid" ] && kill -0 "$(cat "$RUN/ftp.pid")" 2>/dev/null; then exit 0; fi
setsid /usr/bin/python3 "$(dirname "$0")/ftp_server.py" "$UPDATES_DIR/ftp" "${FTP_USER:-update}" "${FTP_PASSWORD:-update}" \
  >"$RUN/ftp.log" 2>&1 </dev/null &
echo $! >"$RUN/ftp.pid"
for _ in $(seq 50); do
  (exec 3<>/dev/tcp/127.0.0.1/21) 2>/dev/null && { echo "FTP stand-in on 127.0.0.1:21 serving $UPDATES_DIR/ftp"; exit 0; }
  sleep 0.2
done
echo "FTP stand-in did not start, see $RUN/ftp.log" >&2
exit 1
