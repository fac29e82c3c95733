#!/usr/bin/env bash
# Builds, starts the WeEngine stand-in server (HTTP 127.0.0.1:5081, MQTT 127.0.0.1:18830) in the
# background, waits for it, then runs the host on http://127.0.0.1:5000 (data in web/App_Data).
set -euo pipefail
cd "$(dirname "$0")"

dotnet build stubs/WeEngineServer
dotnet build web
server_dll=$(dotnet msbuild stubs/WeEngineServer -getProperty:TargetPath)
web_dll=$(dotnet msbuild web -getProperty:TargetPath)

(cd stubs/WeEngineServer && exec dotnet "$server_dll") &
server_pid=$!
trap 'kill $server_pid 2>/dev/null || true' EXIT
for _ in $(seq 1 60); do
    (exec 3<>/dev/tcp/127.0.0.1/5081) 2>/dev/null && break
    sleep 1
done

cd web
dotnet "$web_dll" --urls http://127.0.0.1:5000
