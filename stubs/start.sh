#!/bin/bash
# Run a program against the reader stand-in (reader_standin.py), isolated in
# two network namespaces joined by a veth pair:
#   program side 10.77.0.1/24  <->  reader side 10.77.0.2/24 (stand-in)
# Nothing is connected to the host's interfaces. Needs root.
#
# Usage: stubs/start.sh [--trace FILE] [--port N] -- COMMAND ARGS...
#   --trace FILE  trace for the stand-in (default: demo.trace beside this script)
#   --port N      TCP port of the stand-in (default: 10001)
# COMMAND sees QUABERA_DISCOVERY_ADDRESS=10.77.0.2;
# if DISPLAY is unset, an Xvfb is started and DISPLAY points to it.
set -eu

HERE=$(cd "$(dirname "$0")" && pwd)
TRACE=$HERE/demo.trace
PORT=10001
PROG_IP=10.77.0.1
READER_IP=10.77.0.2

usage() { echo "usage: $0 [--trace FILE] [--port N] -- COMMAND ARGS..." >&2; exit 2; }

while [ $# -gt 0 ]; do
    case $1 in
        --trace) [ $# -ge 2 ] || usage; TRACE=$2; shift 2 ;;
        --port)  [ $# -ge 2 ] || usage; PORT=$2; shift 2 ;;
        --) shift; break ;;
        *) usage ;;
    esac
done
[ $# -gt 0 ] || usage
[ -r "$TRACE" ] || { echo "$0: cannot read trace $TRACE" >&2; exit 2; }
TRACE=$(cd "$(dirname "$TRACE")" && pwd)/$(basename "$TRACE")

PROG_NS=qb-prog-$$
READER_NS=qb-reader-$$
READER_PID=
XVFB_PID=
XVFB_OUT=
PROG_PID=

kill_pid() {  # kill one process we started, wait for it
    [ -n "$1" ] || return 0
    kill "$1" 2>/dev/null || true
    wait "$1" 2>/dev/null || true
}

cleanup() {
    trap - EXIT INT TERM
    set +e
    kill_pid "$PROG_PID"
    kill_pid "$READER_PID"
    kill_pid "$XVFB_PID"
    [ -z "$XVFB_OUT" ] || rm -f "$XVFB_OUT"
    for ns in "$PROG_NS" "$READER_NS"; do
        if [ -e "/run/netns/$ns" ]; then
            # processes left behind by this run inside its own namespace
            for pid in $(ip netns pids "$ns"); do kill "$pid" 2>/dev/null; done
            ip netns del "$ns"
        fi
    done
}
trap cleanup EXIT
trap 'exit 130' INT
trap 'exit 143' TERM

# --- network: two namespaces, one veth pair, nothing else ---
ip netns add "$PROG_NS"
ip netns add "$READER_NS"
ip -n "$PROG_NS" link add veth-prog type veth peer name veth-reader netns "$READER_NS"
ip -n "$PROG_NS" addr add "$PROG_IP/24" dev veth-prog
ip -n "$READER_NS" addr add "$READER_IP/24" dev veth-reader
for ns in "$PROG_NS" "$READER_NS"; do
    ip -n "$ns" link set lo up
done
ip -n "$PROG_NS" link set veth-prog up
ip -n "$READER_NS" link set veth-reader up

# --- the reader stand-in ---
# the real interpreter, not a wrapper script (e.g. a pyenv shim), so that
# READER_PID is the stand-in itself
PYTHON=$(python3 -c 'import sys; print(sys.executable)')
ip netns exec "$READER_NS" "$PYTHON" -u "$HERE/reader_standin.py" "$READER_IP" "$PORT" "$TRACE" \
    > >(sed -u 's/^/[reader] /') 2>&1 &
READER_PID=$!
for _ in $(seq 50); do
    if [ -n "$(ip netns exec "$READER_NS" ss -Hltn "sport = :$PORT")" ]; then break; fi
    kill -0 "$READER_PID" 2>/dev/null || { echo "$0: stand-in did not start" >&2; exit 1; }
    sleep 0.1
done
[ -n "$(ip netns exec "$READER_NS" ss -Hltn "sport = :$PORT")" ] \
    || { echo "$0: stand-in does not listen on port $PORT" >&2; exit 1; }

# --- a display for GUI programs ---
if [ -z "${DISPLAY:-}" ]; then
    # Xvfb picks a free display number itself and writes it to fd 3
    XVFB_OUT=$(mktemp)
    ip netns exec "$PROG_NS" Xvfb -displayfd 3 -nolisten tcp -screen 0 1280x1024x24 \
        3>"$XVFB_OUT" >/dev/null 2>&1 &
    XVFB_PID=$!
    for _ in $(seq 50); do
        [ -s "$XVFB_OUT" ] && break
        kill -0 "$XVFB_PID" 2>/dev/null || { echo "$0: Xvfb did not start" >&2; exit 1; }
        sleep 0.1
    done
    [ -s "$XVFB_OUT" ] || { echo "$0: Xvfb did not start" >&2; exit 1; }
    export DISPLAY=:$(head -n 1 "$XVFB_OUT")
fi

# --- the program ---
export QUABERA_DISCOVERY_ADDRESS=$READER_IP
# Run in the background and wait, so that INT/TERM reach the trap at once.
ip netns exec "$PROG_NS" "$@" <&0 &
PROG_PID=$!
status=0
wait "$PROG_PID" || status=$?
PROG_PID=
exit "$status"
