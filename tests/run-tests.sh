#!/usr/bin/env bash
# Builds and runs every test: starts a throwaway PostgreSQL cluster on a loopback port,
# applies the schema, runs `dotnet test Velrero.sln`, then stops and removes the cluster.
set -euo pipefail

ROOT="$(cd "$(dirname "$0")/.." && pwd)"
PGBIN="${PGBIN:-$(ls -d /usr/lib/postgresql/*/bin 2>/dev/null | sort -V | tail -1)}"
PORT="${VELRERO_TEST_DB_PORT:-55432}"
PASSWORD="velrero-test-$RANDOM$RANDOM"
WORK="$(mktemp -d /tmp/velrero-pg.XXXXXX)"

as_db_owner() {
	if [ "$(id -u)" = 0 ]; then runuser -u postgres -- "$@"; else "$@"; fi
}

cleanup() {
	as_db_owner "$PGBIN/pg_ctl" -D "$WORK/data" -m immediate stop >/dev/null 2>&1 || true
	rm -rf "$WORK"
}
trap cleanup EXIT

echo "$PASSWORD" > "$WORK/pwfile"
[ "$(id -u)" = 0 ] && chown -R postgres "$WORK"
as_db_owner "$PGBIN/initdb" -D "$WORK/data" -U postgres -A scram-sha-256 --pwfile="$WORK/pwfile" >/dev/null
as_db_owner "$PGBIN/pg_ctl" -D "$WORK/data" -l "$WORK/log" -w \
	-o "-c listen_addresses=127.0.0.1 -p $PORT -k $WORK" start >/dev/null

export PGPASSWORD="$PASSWORD"
psql -q -h 127.0.0.1 -p "$PORT" -U postgres -c "CREATE DATABASE velrero;"
psql -q -h 127.0.0.1 -p "$PORT" -U postgres -d velrero -v ON_ERROR_STOP=1 \
	-f "$ROOT/001_Records/src/Velrero.Data/Database/velrero.sql"

export VELRERO_TEST_DB_HOST=127.0.0.1 VELRERO_TEST_DB_PORT="$PORT" VELRERO_TEST_DB_DATABASE=velrero
export VELRERO_TEST_DB_USER=postgres VELRERO_TEST_DB_PASSWORD="$PASSWORD"
unset PGPASSWORD

dotnet test "$ROOT/Velrero.sln" "$@"
