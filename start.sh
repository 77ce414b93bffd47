#!/usr/bin/env bash
# Starts the backend's stand-in on 127.0.0.1 (log: stubs/Server/bin/server.log), then the player with the given options.
set -e
cd "$(dirname "$0")"
port=${PORT:-5080}
dotnet build stubs/Server -nologo -v q > /dev/null
dotnet build stubs/Player -nologo -v q > /dev/null
log=stubs/Server/bin/server.log
dotnet run --project stubs/Server --no-build -- --port "$port" > "$log" 2>&1 &
server=$!
trap 'kill $server 2> /dev/null' EXIT
until grep -q "Stub server listening" "$log"; do
    kill -0 $server 2> /dev/null || { tail -n 20 "$log"; exit 1; }
    sleep 0.2
done
dotnet run --project stubs/Player --no-build -- "$@"
