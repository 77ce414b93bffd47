#!/usr/bin/env bash
# Starts the backend's stand-in on 127.0.0.1 (log: stubs/Server/bin/server.log), then the player with the given options.
set -e
cd "$(dirname "$0")"
port=${PORT:-5080}
dotnet build stubs/Server -nologo -v q > /dev/null
dotnet build stubs/Player -nologo -v q > /dev/null
dotnet run --project stubs/Server --no-build -- --port "$port" > stubs/Server/bin/server.log 2>&1 &
server=$!
trap 'kill $server 2> /dev/null' EXIT
until curl -s -o /dev/null "http://127.0.0.1:$port/"; do sleep 0.2; done
dotnet run --project stubs/Player --no-build -- "$@"
