#!/usr/bin/env bash
# Builds mbReader, starts the COM port and device stand-ins, and runs the program from its output folder.
cd "$(dirname "$0")"
dotnet build mbReader.slnx || exit 1
. stubs/stubs.sh
OUT=$PWD/src/bin/Debug/net48
trap stubs_stop EXIT
stubs_start "$OUT"
cd "$OUT" && mono mbReader.exe
