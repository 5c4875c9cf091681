#!/usr/bin/env bash
# Starts the back end on this machine: builds it, starts the SQL Server stand-in on db/schema.sql unless
# something already listens on localhost:1433, then runs NorteVex.exe under mono from the folder run/
# (trace files and attachments go there), under Xvfb when there is no display.
# Usage: ./start.sh [DATA_FILE ...]  (data files are loaded when the stand-in creates run/NorteVex.db)
set -e
cd "$(dirname "$0")"
dotnet build src/NorteVex.csproj -v q -nologo
mkdir -p run
if ! (exec 3<>/dev/tcp/127.0.0.1/1433) 2>/dev/null; then
  dotnet build stubs/SqlServer/SqlServer.csproj -v q -nologo
  dotnet stubs/SqlServer/bin/Debug/net10.0/SqlServer.dll run/NorteVex.db db/schema.sql "$@" &
  for i in $(seq 50); do (exec 3<>/dev/tcp/127.0.0.1/1433) 2>/dev/null && break; sleep 0.2; done
fi
cd run
export MONO_IOMAP=all
if [ -n "$DISPLAY" ]; then mono ../src/bin/Debug/net48/NorteVex.exe; else xvfb-run -a mono ../src/bin/Debug/net48/NorteVex.exe; fi
