#!/usr/bin/env bash
# Starts a throwaway PostgreSQL 15 cluster on 127.0.0.1 and loads db/schema.sql into database "game".
# Running it again leaves a running cluster and its rows alone; --reset reloads the schema (empty tables).
# Settings: PGPORT_GAME (default 54329), PGDATA_GAME (default /tmp/game-pgdata-<port>).
set -euo pipefail
cd "$(dirname "$0")"
export PATH="$PATH:/usr/lib/postgresql/15/bin"

PORT=${PGPORT_GAME:-54329}
DATA=${PGDATA_GAME:-${TMPDIR:-/tmp}/game-pgdata-$PORT}
DB=game
PSQL=(psql -h 127.0.0.1 -p "$PORT" -U postgres -v ON_ERROR_STOP=1 -q)

# The server refuses to run as root: run it as the "postgres" user then, creating it if missing.
as_owner() { "$@"; }
if [ "$(id -u)" = 0 ]; then
    id postgres >/dev/null 2>&1 || useradd --system --no-create-home postgres
    as_owner() { runuser -u postgres -- "$@"; }
    mkdir -p "$DATA" && chown postgres "$DATA" && chmod 700 "$DATA"
fi

if [ ! -f "$DATA/PG_VERSION" ]; then
    as_owner initdb -D "$DATA" -U postgres -A trust -E UTF8 >/dev/null
fi

if ! as_owner pg_ctl status -D "$DATA" >/dev/null 2>&1; then
    as_owner pg_ctl start -D "$DATA" -w -l "$DATA/server.log" \
        -o "-c listen_addresses=127.0.0.1 -p $PORT -c unix_socket_directories='$DATA'" >/dev/null
fi

if [ -z "$("${PSQL[@]}" -d postgres -tAc "select 1 from pg_database where datname = '$DB'")" ]; then
    "${PSQL[@]}" -d postgres -c "create database $DB"
fi

if [ "${1:-}" = "--reset" ] || [ -z "$("${PSQL[@]}" -d "$DB" -tAc "select to_regclass('public.campaign')")" ]; then
    "${PSQL[@]}" -d "$DB" -c "set client_min_messages = warning; drop schema public cascade; create schema public;"
    "${PSQL[@]}" -d "$DB" -f schema.sql
    echo "Schema loaded from db/schema.sql."
fi

echo "PostgreSQL 15 is running on 127.0.0.1:$PORT (data in $DATA)."
echo "  connection string: Host=127.0.0.1;Port=$PORT;Username=postgres;Database=$DB"
echo "  psql:              psql -h 127.0.0.1 -p $PORT -U postgres $DB"
echo "  stop:              pg_ctl stop -D $DATA   (as the user postgres when root)"
