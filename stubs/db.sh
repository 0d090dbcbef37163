#!/usr/bin/env bash
# Stand-in for the company database: starts this machine's PostgreSQL (installs Debian's package
# where it is missing), creates the database DEMO_PMX_debug owned by sa (password dallalio), and
# loads stubs/schema.sql and the demo data. Running it again starts over from the same data.
set -euo pipefail
cd "$(dirname "$0")"
if ! command -v pg_ctlcluster >/dev/null; then
    apt-get update && apt-get install -y postgresql
fi
version=$(ls /usr/lib/postgresql | sort -n | tail -n 1)
pg_lsclusters -h | grep -q "^$version main" || pg_createcluster "$version" main
# Npgsql commits two connections in one transaction scope as PostgreSQL prepared transactions.
echo "max_prepared_transactions = 20" > "/etc/postgresql/$version/main/conf.d/dallalio.conf"
pg_ctlcluster "$version" main restart
as_postgres() { runuser -u postgres -- psql -v ON_ERROR_STOP=1 -q "$@"; }
as_postgres -tc "SELECT 1 FROM pg_roles WHERE rolname = 'sa'" | grep -q 1 || as_postgres -c "CREATE ROLE sa LOGIN"
as_postgres -c "ALTER ROLE sa PASSWORD 'dallalio'"
as_postgres -tc "SELECT 1 FROM pg_database WHERE datname = 'DEMO_PMX_debug'" | grep -q 1 ||
    as_postgres -c 'CREATE DATABASE "DEMO_PMX_debug" OWNER sa'
PGPASSWORD=dallalio PGOPTIONS='-c client_min_messages=warning' psql -h localhost -U sa -d DEMO_PMX_debug -v ON_ERROR_STOP=1 -q -f schema.sql -f demo/demo.sql
