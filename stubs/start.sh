#!/usr/bin/env bash
# Starts the program after the build: the VEO server stand-in on 127.0.0.1:8440 and the Excel
# stand-in (ExcelHost), pointing the add-in at that server. Closing the window stops both.
set -euo pipefail
cd "$(dirname "$0")"
export MONO_IOMAP=all
mono VeoServer/bin/Debug/net48/VeoServer.exe --port 8440 --seed VeoServer/bin/Debug/net48/seed.txt < <(sleep infinity) &
server=$!
trap 'kill $server 2>/dev/null || true' EXIT
mono ExcelHost/bin/Debug/net48/ExcelHost.exe --server 127.0.0.1:8440 --viewer-port 8441
