#!/usr/bin/env bash
# Starts the lab (run as root): network namespaces belsa-pc (the program, 10.77.0.1) and
# belsa-lan (the units: TechPoint 10.77.0.2, TechNodes 10.77.0.3 and .4) joined by a veth pair,
# and the units' stand-ins in belsa-lan. Nothing leaves these namespaces. Idempotent: a running
# lab is stopped first. Unit folders, keys and logs go to $BELSA_LAB_DIR (default /tmp/belsa-lab).
set -euo pipefail
here=$(cd "$(dirname "$0")" && pwd)
root=$(cd "$here/../.." && pwd)
export BELSA_LAB_DIR=${BELSA_LAB_DIR:-/tmp/belsa-lab}

bash "$here/lab-stop.sh"
# Fresh units: their folders are made anew by the servers (keys are kept).
rm -rf "$BELSA_LAB_DIR"/technode1 "$BELSA_LAB_DIR"/technode2 "$BELSA_LAB_DIR"/techpoint
mkdir -p "$BELSA_LAB_DIR"

# The lab's name service: `ip netns exec` mounts this file over /etc/hosts in belsa-pc, so the
# lab's addresses have names there (the PC is known by this machine's host name).
mkdir -p /etc/netns/belsa-pc
cat >/etc/netns/belsa-pc/hosts <<EOF
127.0.0.1 localhost
10.77.0.1 $(hostname)
10.77.0.2 techpoint
10.77.0.3 technode1
10.77.0.4 technode2
EOF

ip netns add belsa-pc
ip netns add belsa-lan
ip link add bpc0 netns belsa-pc type veth peer name blan0 netns belsa-lan
ip -n belsa-pc link set lo up
ip -n belsa-pc addr add 10.77.0.1/24 dev bpc0
ip -n belsa-pc link set bpc0 up
ip -n belsa-pc route add default dev bpc0
ip -n belsa-lan link set lo up
for unit in 2 3 4; do
    ip -n belsa-lan addr add 10.77.0.$unit/24 dev blan0
done
ip -n belsa-lan link set blan0 up
ip -n belsa-lan route add default dev blan0

# start NAME COMMAND...: runs a stand-in in belsa-lan, its output in NAME.log
start() {
    local name=$1; shift
    setsid ip netns exec belsa-lan "$@" >"$BELSA_LAB_DIR/$name.log" 2>&1 &
}
start techpoint-unit mono "$root/stubs/techpoint-unit/bin/Debug/net48/TechPointUnit.exe" --config "$root/stubs/techpoint-unit/unit.conf"
start ftp-technode1 /usr/bin/python3 "$here/ftp_server.py" --unit technode1 --config "$here/units.conf"
start ftp-technode2 /usr/bin/python3 "$here/ftp_server.py" --unit technode2 --config "$here/units.conf"
start sftp-techpoint /usr/bin/python3 "$here/sftp_server.py" --unit techpoint --config "$here/units.conf"
start telnet-technode1 /usr/bin/python3 "$here/telnet_peer.py" 10.77.0.3 900 TN-Lab-1

# Wait until the servers listen.
for endpoint in 10.77.0.3:21 10.77.0.3:990 10.77.0.4:21 10.77.0.4:990 10.77.0.2:22 10.77.0.3:900; do
    for _ in $(seq 50); do
        ip netns exec belsa-pc bash -c "exec 3<>/dev/tcp/${endpoint%:*}/${endpoint#*:}" 2>/dev/null && break
        sleep 0.2
    done
done
echo "lab started (logs in $BELSA_LAB_DIR)"
