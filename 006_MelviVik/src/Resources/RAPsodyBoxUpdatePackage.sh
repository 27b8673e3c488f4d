#!/bin/sh
# RAPsodyBox update package (the plainest working one): records its version in the log from which
# the box reports its package version (the text after the last '#').
VERSION=1.0.1
LOG=/home/pi/GARRALIA/RAPsodyBoxUpdatePackage.log
CURRENT=$(tr -d '\n' 2>/dev/null < "$LOG")
if [ "${CURRENT##*#}" = "$VERSION" ]; then
  echo "RAPsodyBox is up to date"
  exit 0
fi
mkdir -p /home/pi/GARRALIA
echo "RAPsodyBoxUpdatePackage #$VERSION" >> "$LOG"
echo "RAPsodyBox updated to $VERSION"
