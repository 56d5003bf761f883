#!/usr/bin/env bash
# Starts BelsaNex with its stand-ins (run as root): builds what is missing, starts the lab
# (stubs/lab/lab-start.sh) and runs BelsaNex.exe under mono inside the lab's belsa-pc namespace,
# with the ADDP COM server stand-in on LD_LIBRARY_PATH and stubs/ (puttytel.exe) on PATH. It uses
# $DISPLAY, or starts Xvfb on :98 when there is none. Stop it all with stubs/stop.sh.
set -euo pipefail
root=$(cd "$(dirname "$0")/.." && pwd)
cd "$root"
export BELSA_LAB_DIR=${BELSA_LAB_DIR:-/tmp/belsa-lab}

missing=""
for tool in mono Xvfb gcc ip putty; do command -v $tool >/dev/null || missing=1; done
for module in pyftpdlib OpenSSL paramiko; do /usr/bin/python3 -c "import $module" 2>/dev/null || missing=1; done
if [ -n "$missing" ]; then
    apt-get update -qq && DEBIAN_FRONTEND=noninteractive apt-get install -y -qq --no-install-recommends \
        mono-complete xvfb xauth gcc libc6-dev iproute2 iputils-ping procps \
        python3-pyftpdlib python3-openssl python3-paramiko putty
fi
[ -f BelsaNex/bin/Debug/net48/BelsaNex.exe ] && [ -f stubs/techpoint-unit/bin/Debug/net48/TechPointUnit.exe ] \
    || dotnet build BelsaNex.sln -nologo -v q
mkdir -p build/addp
[ -f build/addp/libole32.so ] || gcc -shared -fPIC -O2 -o build/addp/libole32.so stubs/addp/addp_com.c

bash stubs/lab/lab-start.sh
if [ -z "${DISPLAY:-}" ]; then
    export DISPLAY=:98
    Xvfb $DISPLAY -screen 0 1280x1024x24 -nolisten tcp >"$BELSA_LAB_DIR/xvfb.log" 2>&1 &
    echo $! >"$BELSA_LAB_DIR/xvfb.pid"
    sleep 1
    echo "no DISPLAY: BelsaNex runs on Xvfb $DISPLAY"
fi
ip netns exec belsa-pc env DISPLAY="$DISPLAY" LD_LIBRARY_PATH="$root/build/addp" \
    ADDP_STUB_DATA="$root/stubs/addp/units.txt" PATH="$root/stubs:$PATH" \
    mono BelsaNex/bin/Debug/net48/BelsaNex.exe >"$BELSA_LAB_DIR/belsanex.log" 2>&1 &
echo "BelsaNex started (log: $BELSA_LAB_DIR/belsanex.log); stop with: bash stubs/stop.sh"
