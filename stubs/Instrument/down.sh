#!/bin/bash
# Stops the stand-in instruments started by up.sh: sshd by its PidFile, then every process left in
# each instrument's own mount namespace (found from the namespace holder's pid file).
ROOT=/tmp/garralia-instrument
for S in "$ROOT"/*/; do
  [ -f "$S/holder.pid" ] || continue
  holder=$(cat "$S/holder.pid")
  ns=$(readlink "/proc/$holder/ns/mnt" 2>/dev/null)
  [ -f "$S/sshd.pid" ] && kill "$(cat "$S/sshd.pid")" 2>/dev/null
  kill "$holder" 2>/dev/null
  if [ -n "$ns" ] && [ "$ns" != "$(readlink /proc/$$/ns/mnt)" ]; then
    for p in /proc/[0-9]*; do
      [ "$(readlink "$p/ns/mnt" 2>/dev/null)" = "$ns" ] && kill -9 "${p#/proc/}" 2>/dev/null
    done
  fi
  rm -rf "$S"
done
exit 0
