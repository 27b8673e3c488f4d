#!/bin/bash
# Stops the RAPsodyBox stand-in that up.sh started: its sshd, by its pid file.
RUN=/run/rapsodybox
[ -s $RUN/sshd.pid ] || exit 0
pid=$(cat $RUN/sshd.pid)
kill "$pid" 2>/dev/null
for i in $(seq 25); do kill -0 "$pid" 2>/dev/null || break; sleep 0.2; done
rm -f $RUN/sshd.pid
exit 0
