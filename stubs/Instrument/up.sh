#!/bin/bash
# Starts the stand-in instruments (tests and tries only): TALLALIN/GARRALIA2xx on 127.0.0.2
# (root/tallalin) and GARRALIA340 on 127.0.0.3 (root/garralia340). Each one is Debian's sshd (port
# 22, login shell dash, scp and sftp) plus instrument.py (control 3491, keys 3492, HTTP 80) in its
# own mount namespace (ns.sh). Run as root; installs what it needs; returns when both answer.
set -u
HERE=$(cd "$(dirname "$0")" && pwd)
ROOT=/tmp/garralia-instrument

need=""
for p in openssh-server python3 openssl; do dpkg -s "$p" >/dev/null 2>&1 || need="$need $p"; done
command -v pidof >/dev/null || need="$need sysvinit-utils"
if [ -n "$need" ]; then
  # no system sshd may start: it would take port 22 on every address
  made=""; [ -e /usr/sbin/policy-rc.d ] || { printf '#!/bin/sh\nexit 101\n' > /usr/sbin/policy-rc.d; chmod 755 /usr/sbin/policy-rc.d; made=1; }
  apt-get update -qq && DEBIAN_FRONTEND=noninteractive apt-get install -y -qq $need >/dev/null
  rc=$?; [ -n "$made" ] && rm -f /usr/sbin/policy-rc.d; [ $rc = 0 ] || exit 1
fi

start() { # name address family password
  local S=$ROOT/$1 hash i
  if [ -f "$S/holder.pid" ] && kill -0 "$(cat "$S/holder.pid")" 2>/dev/null; then return 0; fi
  rm -rf "$S"; mkdir -p "$S/ns"
  hash=$(openssl passwd -6 "$4")
  awk -F: -v OFS=: '$1=="root"{$7="/bin/sh"}1' /etc/passwd > "$S/passwd"
  awk -F: -v OFS=: -v h="$hash" '$1=="root"{$2=h}1' /etc/shadow > "$S/shadow"
  chmod 644 "$S/passwd"; chmod 640 "$S/shadow"
  ssh-keygen -q -t ed25519 -N '' -f "$S/ssh_host_ed25519_key"
  cat > "$S/sshd_config" <<CFG
ListenAddress $2:22
HostKey $S/ssh_host_ed25519_key
PidFile $S/sshd.pid
UsePAM no
PasswordAuthentication yes
KbdInteractiveAuthentication no
PubkeyAuthentication no
PermitRootLogin yes
StrictModes no
UseDNS no
PrintMotd no
PrintLastLog no
MaxStartups 50
MaxSessions 30
Subsystem sftp internal-sftp
CFG
  setsid unshare -m --propagation private /bin/sh "$HERE/ns.sh" "$S" "$2" "$3" </dev/null >"$S/ns.log" 2>&1 &
  for i in $(seq 1 100); do
    if (exec 3<>/dev/tcp/$2/22 && exec 4<>/dev/tcp/$2/3491 && exec 5<>/dev/tcp/$2/3492 && exec 6<>/dev/tcp/$2/80) 2>/dev/null; then
      return 0
    fi
    sleep 0.2
  done
  echo "stand-in instrument $1 on $2 did not start:" >&2; cat "$S/ns.log" "$S/sshd.log" >&2 2>/dev/null
  return 1
}

start tallalin 127.0.0.2 2xx tallalin && start garralia340 127.0.0.3 340 garralia340
