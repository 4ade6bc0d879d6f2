#!/usr/bin/env bash
# Sets up the PostgreSQL that the library's default connection setting points at:
# installs Debian's postgresql package when it is missing, starts the cluster and
# creates the role and the database (brarovo / brarovo_card on 127.0.0.1:5432).
set -euo pipefail

DB_USER="${BRAROVO_DB_USER:-brarovo}"
DB_PASSWORD="${BRAROVO_DB_PASSWORD:-brarovo}"
DB_NAME="${BRAROVO_DB_NAME:-brarovo_card}"

SUDO=""
if [ "$(id -u)" -ne 0 ]; then SUDO="sudo"; fi

if ! ls /usr/lib/postgresql/*/bin/postgres >/dev/null 2>&1; then
  $SUDO apt-get update -q
  DEBIAN_FRONTEND=noninteractive $SUDO apt-get install -y -q postgresql
fi

VERSION="$(ls /usr/lib/postgresql | sort -V | tail -1)"
if ! pg_lsclusters -h | grep -q "^$VERSION main"; then
  $SUDO pg_createcluster "$VERSION" main
fi
if ! pg_lsclusters -h | grep -q "^$VERSION main .* online"; then
  $SUDO pg_ctlcluster "$VERSION" main start
fi
for _ in $(seq 1 30); do
  pg_isready -q -h 127.0.0.1 && break
  sleep 1
done

if [ -n "$SUDO" ]; then psql_admin() { sudo -u postgres psql -v ON_ERROR_STOP=1 -qtAc "$1"; }; else psql_admin() { su postgres -c "psql -v ON_ERROR_STOP=1 -qtAc \"$1\""; }; fi

if [ "$(psql_admin "SELECT 1 FROM pg_roles WHERE rolname = '$DB_USER'")" != "1" ]; then
  psql_admin "CREATE ROLE $DB_USER LOGIN PASSWORD '$DB_PASSWORD'"
fi
if [ "$(psql_admin "SELECT 1 FROM pg_database WHERE datname = '$DB_NAME'")" != "1" ]; then
  psql_admin "CREATE DATABASE $DB_NAME OWNER $DB_USER"
fi
echo "PostgreSQL $VERSION is up: database $DB_NAME, role $DB_USER on 127.0.0.1:5432"
