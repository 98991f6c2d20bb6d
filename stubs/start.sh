#!/usr/bin/env bash
# Starts the program after the build: the VEO server stand-in on 127.0.0.1:8440 and the Excel
# stand-in (ExcelHost), pointing the add-in at that server and its BACnet database at this machine's
# MariaDB (see the README), and the viewer stand-in on 8441. Closing the window stops them all.
set -euo pipefail
cd "$(dirname "$0")"
mono VeoServer/bin/Debug/net48/VeoServer.exe --port 8440 --seed VeoServer/bin/Debug/net48/seed.txt < <(sleep infinity) &
server=$!
# The viewer stand-in on 8441 reads "select ID..." and "show" from this terminal (clicks in the viewer).
viewer_cmd=(mono Viewer/bin/Debug/net48/Viewer.exe --port 8441)
if [ -t 0 ]; then "${viewer_cmd[@]}" <&0 & else "${viewer_cmd[@]}" < <(sleep infinity) & fi
viewer=$!
trap 'kill $server $viewer 2>/dev/null || true' EXIT
mono ExcelHost/bin/Debug/net48/ExcelHost.exe --server 127.0.0.1:8440 --viewer-port 8441 --bacnet-db-host 127.0.0.1
