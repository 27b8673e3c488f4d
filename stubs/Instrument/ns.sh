#!/bin/sh
# Stand-in instrument (TALLALIN/GARRALIA2xx or GARRALIA340), run by up.sh inside its own mount
# namespace (unshare -m, private propagation): the instrument's users, files and commands exist only
# here; the machine's own /etc, /home, /root, /var, /usr/sbin stay untouched.
# Usage: ns.sh STATE_DIR ADDRESS FAMILY   (FAMILY: 2xx or 340)
set -e
S=$1; ADDR=$2; FAMILY=$3
HERE=$(cd "$(dirname "$0")" && pwd)
ulimit -c 0
cd /

# the instrument's users and passwords (copies made by up.sh), its own /home, /root, /mnt, /run
mount --bind "$S/passwd" /etc/passwd
mount --bind "$S/shadow" /etc/shadow
for d in /home /root /mnt /run "$S/ns"; do mount -t tmpfs -o mode=755 tmpfs "$d"; done
mkdir -p /run/sshd /run/lock /mnt/media/card/records "$S/ns/var/u" "$S/ns/var/w" "$S/ns/sbin/u/garralia" "$S/ns/sbin/w"
chmod 755 /run/sshd
chmod 1777 /run/lock

# the instrument's commands, laid over /usr/sbin (= /sbin)
U=$S/ns/sbin/u
if [ "$FAMILY" = 2xx ]; then APP=garralia270app; STOP=garralia270stop; else APP=garralia280; STOP=garralia280stop; fi
cp /bin/sleep "$U/garralia/$APP"            # the application's process (pidof finds it by name)
# started from scripts or the shell alike, it takes SIGINT and SIGQUIT (kill -2/-3) as a device would
printf '#!/usr/bin/perl\n# garralia stand-in: the application\n$SIG{INT} = $SIG{QUIT} = "DEFAULT";\nexec {"/usr/sbin/garralia/%s"} "%s", "infinity";\n' "$APP" "$APP" > "$U/$APP"
printf '#!/bin/sh\n# garralia stand-in: stops the application\np=$(pidof %s) || exit 0\nkill $p\n' "$APP" > "$U/$STOP"
if [ "$FAMILY" = 340 ]; then
  cat > "$U/garralia280start" <<'EOF'
#!/bin/sh
# garralia stand-in: starts the application and records its process id in the information file
pidof garralia280 >/dev/null && exit 0
setsid /usr/sbin/garralia280 </dev/null >/dev/null 2>&1 &
sleep 0.2
sed -i "s/process_id=\"[0-9]*\"/process_id=\"$(pidof garralia280)\"/" /var/garralia280info/sdtappInfo.xml 2>/dev/null || true
EOF
  START=/usr/sbin/garralia280start
else
  START="setsid /usr/sbin/$APP </dev/null >/dev/null 2>&1 &"
fi
for c in reboot poweroff; do
  printf '#!/bin/sh\n# garralia stand-in: %s (stops the application and records the event)\n/usr/sbin/%s\necho "$(date +%%s) %s" >> /var/log/garralia-power.log\n' "$c" "$STOP" "$c" > "$U/$c"
done
echo "$START" >> "$U/reboot"
chmod 755 "$U"/* "$U/garralia/$APP"
mount -t overlay overlay -o "lowerdir=/usr/sbin,upperdir=$U,workdir=$S/ns/sbin/w" /usr/sbin
mount -t overlay overlay -o "lowerdir=/var,upperdir=$S/ns/var/u,workdir=$S/ns/var/w" /var
# never go on unless the machine's reboot/poweroff are hidden here
grep -q 'garralia stand-in' /sbin/reboot && grep -q 'garralia stand-in' /sbin/poweroff || exit 1

echo $$ > "$S/holder.pid"
sh -c "$START" </dev/null >/dev/null 2>&1
/usr/sbin/sshd -f "$S/sshd_config" -E "$S/sshd.log"
exec /usr/bin/python3 "$HERE/instrument.py" "$ADDR" "$FAMILY"
