#!/bin/bash
# Stops what stubs/start.sh started: each folder's down.sh ends its own processes by their ids.
cd "$(dirname "$0")"
for s in */down.sh; do [ -e "$s" ] && bash "$s"; done
exit 0
