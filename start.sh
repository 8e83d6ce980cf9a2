#!/usr/bin/env bash
# Starts the app as a user would: the API server stand-in on a loopback port, then the phone
# stand-in pointed at it (SCRATCHMAP_API_URL); the server stops when the phone quits.
# Input comes from the terminal or a file: ./start.sh < session.txt
set -e
cd "$(dirname "$0")"
port=${SCRATCHMAP_API_PORT:-5080}
log=${TMPDIR:-/tmp}/scratchmap-api.log
dotnet build ScratchMap.slnx -v q -nologo > /dev/null
dotnet stubs/ApiServer/bin/Debug/net10.0/ApiServer.dll --urls "http://127.0.0.1:$port" > "$log" 2>&1 &
server=$!
trap 'kill $server 2> /dev/null' EXIT
until grep -q "Now listening" "$log"; do
    kill -0 $server || { cat "$log"; exit 1; }
    sleep 0.2
done
SCRATCHMAP_API_URL="http://127.0.0.1:$port" dotnet stubs/Phone/bin/Debug/net10.0/Phone.dll
