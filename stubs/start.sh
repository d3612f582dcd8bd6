#!/bin/bash
# Starts the VOW server stand-in (stubs/vow_server.py) on a loopback port when nothing answers
# there yet, then the helper with the Explorer stand-in (stubs/explorer.exe) on PATH, under X.
#   stubs/start.sh [request]
# VOW_PORT (8443), VOW_FILES (~/vow-server-files) and VOW_TOKEN (secret) set the server's port,
# folder and token.
cd "$(dirname "$0")/.."
port=${VOW_PORT:-8443} files=${VOW_FILES:-$HOME/vow-server-files}
if ! (exec 3<>/dev/tcp/127.0.0.1/$port) 2>/dev/null; then
    python3 stubs/vow_server.py "$port" "$files" "${VOW_TOKEN:-secret}" &
    for i in $(seq 50); do sleep 0.2; (exec 3<>/dev/tcp/127.0.0.1/$port) 2>/dev/null && break; done
fi
[ -n "$DISPLAY" ] || x=(xvfb-run -a)
PATH="$PWD/stubs:$PATH" MONO_IOMAP=all exec "${x[@]}" mono src/bin/Debug/net48/VOWHelper.exe "$@"
