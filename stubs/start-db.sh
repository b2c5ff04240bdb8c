#!/usr/bin/env bash
# Stand-in for the platform's SQL Server: starts PostgreSQL (Debian), creates role and database
# formquery when missing, then loads stubs/sqlserver.sql and db/schema.sql. Safe to run again.
set -e
cd "$(dirname "$0")/.."
if ! command -v pg_ctlcluster >/dev/null || [ -z "$(ls /etc/postgresql 2>/dev/null)" ]; then
    apt-get update
    DEBIAN_FRONTEND=noninteractive apt-get install -y postgresql
fi
version=$(ls /etc/postgresql | sort -n | tail -n 1)
pg_ctlcluster "$version" main status >/dev/null || pg_ctlcluster "$version" main start
admin() { runuser -u postgres -- psql -q -v ON_ERROR_STOP=1 -tA "$@"; }
[ "$(admin -c "select 1 from pg_roles where rolname = 'formquery'")" = 1 ] ||
    admin -c "create role formquery login password 'formquery'"
[ "$(admin -c "select 1 from pg_database where datname = 'formquery'")" = 1 ] ||
    admin -c "create database formquery owner formquery"
admin -c "alter database formquery set search_path = dbo, public"
PGPASSWORD=formquery psql -q -v ON_ERROR_STOP=1 -h localhost -U formquery -d formquery \
    -f stubs/sqlserver.sql -f db/schema.sql
