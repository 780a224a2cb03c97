#!/usr/bin/env bash
# Starts the stand-ins for the hotel system's database (PostgreSQL on 127.0.0.1:54329, reached
# through psqlODBC as DSN Edel32, see odbc.ini) and for the Windows registry (Mono's registry
# files in registry/), then runs the given command with both. Can be run again.
set -e
export PGOPTIONS="-c client_min_messages=warning"
stubs=$(cd "$(dirname "$0")" && pwd)
data=${EDEL_PGDATA:-/tmp/edel-pgdata}
as_postgres() { if [ "$(id -u)" = 0 ]; then runuser -u postgres -- "$@"; else "$@"; fi; }
if [ ! -f "$data/PG_VERSION" ]; then
    mkdir -p "$data"
    [ "$(id -u)" = 0 ] && chown postgres "$data"
    as_postgres initdb -D "$data" -U postgres --auth=trust -E UTF8 >/dev/null
fi
as_postgres pg_ctl status -D "$data" >/dev/null ||
    as_postgres pg_ctl start -w -D "$data" -l "$data/server.log" -o "-h 127.0.0.1 -p 54329 -k /tmp"
psql="psql -h 127.0.0.1 -p 54329 -U postgres -v ON_ERROR_STOP=1 -q"
$psql -tc "SELECT 1 FROM pg_roles WHERE rolname = 'edel'" | grep -q 1 || $psql -c "CREATE ROLE edel LOGIN"
$psql -tc "SELECT 1 FROM pg_database WHERE datname = 'edel'" | grep -q 1 || $psql -c "CREATE DATABASE edel OWNER edel"
psql -h 127.0.0.1 -p 54329 -U edel -d edel -v ON_ERROR_STOP=1 -q -f "$stubs/edel.sql"
export MONO_REGISTRY_PATH="$stubs/registry" ODBCINI="$stubs/odbc.ini"
"$@"
