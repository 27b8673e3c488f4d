#!/bin/bash
# Starts every stand-in: each folder under stubs/ that has an up.sh (run as root).
cd "$(dirname "$0")"
for s in */up.sh; do [ -e "$s" ] || continue; bash "$s" || { echo "stand-in $s failed" >&2; exit 1; }; done
exit 0
