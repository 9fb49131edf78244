#!/usr/bin/env bash
# Starts/stops the stand-in for SQL Server: a PostgreSQL cluster of its own (loopback, port 54329) with
# the databases CyvaVelMaster and CyvaVel, and the TDS front stubs/SqlServer on 127.0.0.1:PORT (14330).
# usage: stubs/sqlserver.sh start|stop [PORT]     data and logs: $SQLSTANDIN_DIR (default /tmp/sqlstandin),
# PostgreSQL port: $SQLSTANDIN_PGPORT (default 54329); SQLSTANDIN_LOG=1 logs every statement to standin.log.
set -euo pipefail
HERE=$(cd "$(dirname "$0")" && pwd); ROOT=$(dirname "$HERE")
CMD=${1:-start}; PORT=${2:-14330}; PGPORT=${SQLSTANDIN_PGPORT:-54329}
PGCS="Host=127.0.0.1;Port=$PGPORT;Username=postgres;Timeout=30;Command Timeout=300"
DIR=${SQLSTANDIN_DIR:-/tmp/sqlstandin}
PGBIN=$(ls -d /usr/lib/postgresql/*/bin 2>/dev/null | sort -V | tail -1 || true)
as_pg() { if [ "$(id -u)" = 0 ]; then runuser -u postgres -- "$@"; else "$@"; fi; }

stop() {
  if [ -f "$DIR/standin.pid" ]; then kill "$(cat "$DIR/standin.pid")" 2>/dev/null || true; rm -f "$DIR/standin.pid"; fi
  if [ -n "$PGBIN" ] && [ -f "$DIR/pg/postmaster.pid" ]; then as_pg "$PGBIN/pg_ctl" -D "$DIR/pg" -m fast -w stop >/dev/null || true; fi
}

if [ "$CMD" = stop ]; then stop; exit 0; fi
stop
if [ -z "$PGBIN" ]; then
  apt-get update -qq && DEBIAN_FRONTEND=noninteractive apt-get install -y -qq postgresql >/dev/null
  PGBIN=$(ls -d /usr/lib/postgresql/*/bin | sort -V | tail -1)
fi
mkdir -p "$DIR"
if [ "$(id -u)" = 0 ]; then chown postgres "$DIR"; fi
if [ ! -f "$DIR/pg/PG_VERSION" ]; then
  as_pg "$PGBIN/initdb" -D "$DIR/pg" -U postgres --auth=trust -E UTF8 --locale=C.UTF-8 >/dev/null
fi
as_pg "$PGBIN/pg_ctl" -D "$DIR/pg" -l "$DIR/pg.log" -w \
  -o "-p $PGPORT -c listen_addresses=127.0.0.1 -k $DIR -c fsync=off -c synchronous_commit=off" start >/dev/null
dotnet build "$HERE/SqlServer/SqlServer.csproj" -c Release -o "$DIR/bin" -nologo -v q >/dev/null
export PGOPTIONS="-c client_min_messages=warning"
PSQL="psql -h 127.0.0.1 -p $PGPORT -U postgres -v ON_ERROR_STOP=1 -q"
for role in master tenant; do
  cat=$([ $role = master ] && echo CyvaVelMaster || echo CyvaVel); db=${cat,,}
  $PSQL -d postgres -c "drop database if exists $db" -c "create database $db" >/dev/null
  $PSQL -d "$db" -f "$HERE/SqlServer/prelude.sql" >/dev/null
  [ $role = tenant ] && $PSQL -d "$db" -f "$HERE/SqlServer/aspnet.sql" >/dev/null
  f="$ROOT/004_CyvaVelDataMapping/sql/$role.sql"
  if [ -f "$f" ]; then dotnet "$DIR/bin/SqlServer.dll" load "$cat" "$f" "$PGCS" >/dev/null; fi
done
nohup dotnet "$DIR/bin/SqlServer.dll" "$PORT" "$PGCS" >"$DIR/standin.log" 2>&1 &
echo $! >"$DIR/standin.pid"
for i in $(seq 1 100); do
  if (exec 3<>/dev/tcp/127.0.0.1/"$PORT") 2>/dev/null; then echo "SQL Server stand-in on 127.0.0.1,$PORT"; exit 0; fi
  sleep 0.2
done
echo "stand-in did not start; see $DIR/standin.log" >&2; exit 1
