#!/usr/bin/env bash
# Stops the lab: ends every process in the lab's namespaces and deletes them, and removes the
# lab's hosts file. Safe to run when the lab is not up.
for ns in belsa-pc belsa-lan; do
    if ip netns list | grep -qw "$ns"; then
        pids=$(ip netns pids "$ns")
        [ -n "$pids" ] && kill $pids 2>/dev/null
        sleep 0.5
        pids=$(ip netns pids "$ns")
        [ -n "$pids" ] && kill -9 $pids 2>/dev/null
        ip netns del "$ns"
    fi
done
rm -f /etc/netns/belsa-pc/hosts
rmdir /etc/netns/belsa-pc /etc/netns 2>/dev/null
exit 0
