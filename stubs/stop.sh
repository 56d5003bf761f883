#!/usr/bin/env bash
# Stops what stubs/start.sh started: BelsaNex and the lab, and the Xvfb it started, if any.
export BELSA_LAB_DIR=${BELSA_LAB_DIR:-/tmp/belsa-lab}
bash "$(dirname "$0")/lab/lab-stop.sh"
if [ -f "$BELSA_LAB_DIR/xvfb.pid" ]; then
    kill "$(cat "$BELSA_LAB_DIR/xvfb.pid")" 2>/dev/null
    rm -f "$BELSA_LAB_DIR/xvfb.pid"
fi
echo "stopped"
