#!/bin/bash
# Stops the stand-in for the Checker (see up.sh): only the processes up.sh started, by their ids.
DIR=/tmp/melvivik-checker
for p in checker socat; do
  [ -f "$DIR/$p.pid" ] && kill "$(cat "$DIR/$p.pid")" 2>/dev/null
  rm -f "$DIR/$p.pid"
done
exit 0
