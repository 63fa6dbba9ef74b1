#!/usr/bin/env bash
# Lays the project's test network and starts the stand-in robots (stubs/RobotStandIn, built first by
# `dotnet build`). Run as root. Namespace "pc" (198.51.100.1) is for the selector, the example and the
# tests; namespace "palro" holds one stand-in robot per address. Both are dropped and made anew each
# time. Each robot's log is $PALRO_LOG_DIR/<serial>.log (default /tmp/palro-robots).
set -eu
cd "$(dirname "$0")/.."
log=${PALRO_LOG_DIR:-/tmp/palro-robots}
robot=stubs/RobotStandIn/bin/Debug/net48/RobotStandIn.exe
[ -f "$robot" ] || { echo "build first: dotnet build PalroSelector.slnx" >&2; exit 1; }

for ns in pc palro; do
  if ip netns list | grep -qw "$ns"; then
    ip netns pids "$ns" | xargs -r kill 2>/dev/null || true
    ip netns del "$ns"
  fi
done
sleep 1
ip netns add pc
ip netns add palro
ip link add pc0 type veth peer name palro0
ip link set pc0 netns pc
ip link set palro0 netns palro
ip -n pc addr add 198.51.100.1/24 dev pc0
ip -n pc link set lo up
ip -n pc link set pc0 up
ip -n pc route add default dev pc0
ip -n palro link set lo up
ip -n palro link set palro0 up

rm -rf "$log"; mkdir -p "$log"
# address host name serial launch-answer auth-code app-port
while read -r addr host name serial launch auth; do
  ip -n palro addr add "$addr/24" dev palro0
  ip netns exec palro nohup mono "$robot" "$addr" "$host" "$name" "$serial" "$launch" "$auth" 50080 \
    > "$log/$serial.log" 2>&1 &
done <<'ROBOTS'
198.51.100.2 palro-a Alice S0001 ack 1234
198.51.100.3 palro-b Bob S0002 ack 5678
198.51.100.4 palro-c Carol S0003 busy 0000
198.51.100.5 palro-d Dave S0004 version 0000
198.51.100.6 palro-e Eve S0005 old 0000
198.51.100.7 palro-f Frank S0006 none 0000
ROBOTS
for serial in S0001 S0002 S0003 S0004 S0005 S0006; do
  for _ in $(seq 50); do grep -q ready "$log/$serial.log" 2>/dev/null && break; sleep 0.2; done
  grep -q ready "$log/$serial.log" || { cat "$log/$serial.log"; exit 1; }
done
echo "robots ready, logs in $log"
