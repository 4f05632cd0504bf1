#!/usr/bin/env bash
# Stand-in for the datalogger: an echo device on a pseudo-terminal (socat), with ptymodem.so
# preloaded so that Mono's SerialPort opens it. Runs COMMAND with DEVICE_PORT set to the
# device's path and exits with COMMAND's status.
# Usage: stubs/device.sh COMMAND...
set -euo pipefail
here=$(cd "$(dirname "$0")" && pwd)
export DEVICE_PORT=${DEVICE_PORT:-$here/ttyDEVICE}
if [ ! -f "$here/ptymodem.so" ] || [ "$here/ptymodem.c" -nt "$here/ptymodem.so" ]; then
	gcc -shared -fPIC -O2 -o "$here/ptymodem.so" "$here/ptymodem.c" -ldl
fi
# A link left by an earlier run would end the wait below too early.
[ -L "$DEVICE_PORT" ] && rm -f "$DEVICE_PORT"
socat "PTY,link=$DEVICE_PORT,raw,echo=0" EXEC:cat &
socat_pid=$!
trap 'kill $socat_pid 2>/dev/null || true' EXIT
for _ in $(seq 100); do
	[ -e "$DEVICE_PORT" ] && break
	sleep 0.1
done
[ -e "$DEVICE_PORT" ] || { echo "device.sh: socat made no $DEVICE_PORT" >&2; exit 1; }
status=0
LD_PRELOAD="$here/ptymodem.so" "$@" || status=$?
exit $status
