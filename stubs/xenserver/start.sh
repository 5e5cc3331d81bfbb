#!/usr/bin/env bash
# Starts the XenServer stand-in (server.py) in the foreground, with a self-signed certificate for
# its address that Mono is made to trust (cert-sync --user).
#   start.sh [--address A] [--seed FILE] [--state FILE] [--netns NAME]
# --netns: the stand-in runs as a host of its own, in a network namespace NAME joined to this one by a
# veth pair (this side takes the address ending in .1 of A's /24); host-shutdown and host-reboot
# take its link down, and after host-shutdown Wake-on-LAN (UDP port 9, on this side) brings it up.
set -e
here=$(cd "$(dirname "$0")" && pwd)
address=127.0.0.1 seed=$here/seed.json state= netns=
while [ $# -gt 0 ]; do
  case $1 in
    --address) address=$2 ;; --seed) seed=$2 ;; --state) state=$2 ;; --netns) netns=$2 ;;
    *) echo "usage: start.sh [--address A] [--seed FILE] [--state FILE] [--netns NAME]" >&2; exit 2 ;;
  esac
  shift 2
done
certs=${XENSERVER_CERTS:-$HOME/.xenserver-standin}
mkdir -p "$certs"
pem=$certs/$address.pem
if [ ! -f "$pem" ]; then
  openssl req -x509 -newkey rsa:2048 -nodes -days 3650 -subj "/CN=$address" -addext "subjectAltName=IP:$address" \
    -keyout "$certs/$address.key" -out "$certs/$address.crt" 2>/dev/null
  cat "$certs/$address.crt" "$certs/$address.key" > "$pem"
  cert-sync --user "$certs/$address.crt" >/dev/null
fi
args=(--address "$address" --seed "$seed" --cert "$pem")
[ -z "$state" ] || args+=(--state "$state")
if [ -n "$netns" ]; then
  ip netns del "$netns" 2>/dev/null || true
  ip link del "$netns-h" 2>/dev/null || true
  ip netns add "$netns"
  ip link add "$netns-h" type veth peer name "$netns-x"
  ip link set "$netns-x" netns "$netns"
  ip addr add "${address%.*}.1/24" dev "$netns-h"
  ip link set "$netns-h" up
  ip netns exec "$netns" ip addr add "$address/24" dev "$netns-x"
  ip netns exec "$netns" ip link set "$netns-x" up
  ip netns exec "$netns" ip link set lo up
  exec python3 "$here/server.py" "${args[@]}" --netns "$netns" --link "$netns-x"
fi
exec python3 "$here/server.py" "${args[@]}"
