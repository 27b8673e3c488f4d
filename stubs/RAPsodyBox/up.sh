#!/bin/bash
# Stand-in for the RAPsodyBox (a Raspberry Pi the program reaches over SSH): Debian's sshd on
# 127.0.0.4:22 inside its own mount namespace, where user pi (password raspberry, passwordless
# sudo) has /home/pi/GARRALIA/serial, the update package log, i2cget/i2cset over a 256-byte
# EEPROM file, SFTP and a dash login shell whose prompt holds ":~$". The select button: a file
# /run/rapsodybox/box/switch, once created, prints SWITCH on pi's open terminals.
# The machine's own /etc and /home are not changed. Stop with down.sh.
set -e
RUN=/run/rapsodybox
BOX=$RUN/box

if [ "$1" = inside ]; then
  # Runs inside the mount namespace: private users, home, PATH scripts and logs, then sshd.
  mount --bind $RUN/passwd /etc/passwd
  mount --bind $RUN/group /etc/group
  mount --bind $RUN/shadow /etc/shadow
  mount --bind $RUN/sudoers.d /etc/sudoers.d
  mount --bind $RUN/bin /usr/local/bin
  mount -t tmpfs tmpfs /var/log
  mount -t tmpfs tmpfs /home
  mkdir -p /home/pi/GARRALIA
  printf '123456789\n000004711\n0X1A2B3C4D\n' > /home/pi/GARRALIA/serial
  printf 'RAPsodyBoxUpdatePackage installed #1.0.0\n' > /home/pi/GARRALIA/RAPsodyBoxUpdatePackage.log
  echo "PS1='pi@raspberrypi:~\$ '" > /home/pi/.profile
  chown -R pi:pi /home/pi
  /usr/sbin/sshd -f $RUN/sshd_config
  # The select button: once the switch file appears, SWITCH is printed on every terminal pi has
  # open, until sshd is stopped.
  ( set +e; sleep 1
    while [ -s $RUN/sshd.pid ]; do
      if [ -e $BOX/switch ]; then
        rm -f $BOX/switch
        for t in /dev/pts/[0-9]*; do [ "$(stat -c %u $t)" = 1000 ] && echo SWITCH > $t; done
      fi
      sleep 0.2
    done ) </dev/null >/dev/null 2>&1 &
  exit 0
fi

cd "$(dirname "$0")"
need=""
for p in openssh-server sudo openssl; do dpkg -s $p >/dev/null 2>&1 || need="$need $p"; done
if [ -n "$need" ]; then
  made=""
  [ -e /usr/sbin/policy-rc.d ] || { printf '#!/bin/sh\nexit 101\n' > /usr/sbin/policy-rc.d; chmod 755 /usr/sbin/policy-rc.d; made=1; }
  for i in $(seq 30); do
    apt-get update -qq && DEBIAN_FRONTEND=noninteractive apt-get install -y -qq $need >/dev/null && break
    sleep 10
  done
  [ -n "$made" ] && rm -f /usr/sbin/policy-rc.d
fi

[ -f $RUN/sshd.pid ] && bash ./down.sh
rm -rf $RUN && mkdir -p $RUN/bin $RUN/sudoers.d $BOX /run/sshd

grep -v '^pi:' /etc/passwd > $RUN/passwd; echo 'pi:x:1000:1000:pi:/home/pi:/bin/sh' >> $RUN/passwd
grep -v '^pi:' /etc/group > $RUN/group; echo 'pi:x:1000:' >> $RUN/group
grep -v '^pi:' /etc/shadow > $RUN/shadow; echo "pi:$(openssl passwd -6 raspberry):19000:0:99999:7:::" >> $RUN/shadow
chmod 640 $RUN/shadow; chown root:shadow $RUN/shadow 2>/dev/null || true
echo 'pi ALL=(ALL) NOPASSWD: ALL' > $RUN/sudoers.d/pi; chmod 440 $RUN/sudoers.d/pi

# EEPROM map: 0x01-0x04 equipment no., 0x10-0x13 PCB no., 0x20 issue, 0x30 device type,
# 0x40-0x42 calibration, 0x50-0x52 batch no./month/year; unset bytes read 0xFF.
head -c 256 /dev/zero | tr '\0' '\377' > $BOX/eeprom
printf '\x07\x5b\xcd\x15' | dd of=$BOX/eeprom bs=1 seek=1 conv=notrunc status=none
printf '\x00\x00\x12\x67' | dd of=$BOX/eeprom bs=1 seek=16 conv=notrunc status=none
printf '\x01' | dd of=$BOX/eeprom bs=1 seek=32 conv=notrunc status=none
printf '\x0c\x05\x18' | dd of=$BOX/eeprom bs=1 seek=80 conv=notrunc status=none
chown -R 1000:1000 $BOX

cat > $RUN/bin/i2cget <<EOF2
#!/bin/sh
# i2cget -y 1 0x50 ADDR: the EEPROM byte at ADDR as 0xnn
printf '0x%s\n' \$(od -An -tx1 -j \$((\$4)) -N1 $BOX/eeprom | tr -d ' ')
EOF2
cat > $RUN/bin/i2cset <<EOF2
#!/bin/sh
# i2cset -y 1 0x50 ADDR V1 [V2 ...] [i]: writes the values from ADDR on
a=\$((\$4)); shift 4
for v in "\$@"; do
  [ "\$v" = i ] && continue
  printf "\\\\\$(printf %o \$((\$v)))" | dd of=$BOX/eeprom bs=1 seek=\$a conv=notrunc status=none
  a=\$((a+1))
done
EOF2
chmod 755 $RUN/bin/*

ssh-keygen -q -N '' -t ed25519 -f $RUN/host_ed25519
# KexAlgorithms: the curve25519 exchange of an older Pi's sshd; the post-quantum default costs SSH.NET
# about 0.5 s a connection under Mono, against the program's 1.5 s timeout.
cat > $RUN/sshd_config <<EOF2
ListenAddress 127.0.0.4:22
HostKey $RUN/host_ed25519
PidFile $RUN/sshd.pid
UsePAM no
PasswordAuthentication yes
KbdInteractiveAuthentication no
PermitRootLogin no
AllowUsers pi
PrintMotd no
PrintLastLog no
KexAlgorithms curve25519-sha256,curve25519-sha256@libssh.org
Subsystem sftp internal-sftp
EOF2

unshare -m --propagation private bash "$PWD/up.sh" inside
for i in $(seq 50); do
  [ -s $RUN/sshd.pid ] && (exec 3<>/dev/tcp/127.0.0.4/22) 2>/dev/null && exit 0
  sleep 0.2
done
echo "RAPsodyBox stand-in did not start" >&2
exit 1
