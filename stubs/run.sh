#!/usr/bin/env bash
# Start command: builds, starts the vendor API replacement (stubs/VendorServer) on 127.0.0.1,
# points the app at it and runs the device (stubs/Device) with the app, reading commands from
# the terminal. Options are handed to the device (--folder DIR, --mac AA-BB-.., --offline).
set -euo pipefail
cd "$(dirname "$0")/.."
PORT="${VFC_PORT:-5080}"
dotnet build stubs/VendorServer/VendorServer.csproj -nologo -v q >/dev/null
dotnet build stubs/Device/Device.csproj -nologo -v q >/dev/null
dotnet stubs/VendorServer/bin/Debug/net10.0/VendorServer.dll --urls "http://127.0.0.1:$PORT" >/dev/null &
SERVER=$!
trap 'kill $SERVER 2>/dev/null' EXIT
for i in $(seq 100); do (echo > "/dev/tcp/127.0.0.1/$PORT") 2>/dev/null && break; sleep 0.1; done
export VFC_API_URL="http://127.0.0.1:$PORT/"
# No captive portal runs here: the Coova status address points at this machine too.
export VFC_COOVA_URL="http://127.0.0.1:3990/json/status"
dotnet stubs/Device/bin/Debug/net10.0/Device.dll "$@"
