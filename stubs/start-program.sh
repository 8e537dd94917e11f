#!/bin/bash
# Starts the program against the server's stand-ins (stubs/server), with any command-line options given.
set -e
TOP=$(cd "$(dirname "$0")/.." && pwd)
dotnet build "$TOP/src/COBRASExport.csproj" -nologo -v q
bash "$TOP/stubs/server/start.sh"
cp "$TOP/stubs/server/odbc.local.config" "$TOP/src/bin/Debug/net48/"
cd "$TOP/src/bin/Debug/net48"
MONO_IOMAP=all exec mono COBRASExport.exe "$@"
