#!/usr/bin/env bash
# Starts the server (007, CyvaVel.WcfServer.exe under Mono) after `dotnet build Backend.sln`: first the
# SQL Server stand-in (stubs/sqlserver.sh) unless one already answers on 127.0.0.1,14330, then the
# program with the sign-in stand-in (stubs/WcfIdentity) beside it. The server runs until Ctrl+C or the
# end of its input; a stand-in this script started is stopped after it.   usage: stubs/start-server.sh [Debug|Release]
set -euo pipefail
HERE=$(cd "$(dirname "$0")" && pwd); ROOT=$(dirname "$HERE"); CONFIG=${1:-Debug}
BIN="$ROOT/007_CyvaVelWcfServer/bin/$CONFIG/net48"
cp "$HERE/WcfIdentity/bin/$CONFIG/net48/WcfIdentity.dll" "$BIN/"
started=0
if ! (exec 3<>/dev/tcp/127.0.0.1/14330) 2>/dev/null; then "$HERE/sqlserver.sh" start; started=1; fi
rc=0
mono "$BIN/CyvaVel.WcfServer.exe" || rc=$?
if [ $started = 1 ]; then "$HERE/sqlserver.sh" stop; fi
exit $rc
