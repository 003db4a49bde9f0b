#!/usr/bin/env bash
# Installs and starts what the library and its tests need (run as root): Mono, ODBC with the
# PostgreSQL driver, and PostgreSQL, the stand-in for the Oracle, SQL Server and DB2 servers.
set -euo pipefail
export DEBIAN_FRONTEND=noninteractive
apt-get update
apt-get install -y mono-complete unixodbc odbc-postgresql postgresql
service postgresql start
for i in $(seq 1 30); do pg_isready -h 127.0.0.1 -p 5432 && break; sleep 1; done
su postgres -c "psql -tAc \"SELECT 1 FROM pg_roles WHERE rolname='qualelor'\"" | grep -q 1 ||
  su postgres -c "psql -c \"CREATE ROLE qualelor LOGIN PASSWORD 'qualelor'\""
su postgres -c "psql -tAc \"SELECT 1 FROM pg_database WHERE datname='qualelor'\"" | grep -q 1 ||
  su postgres -c "psql -c \"CREATE DATABASE qualelor OWNER qualelor\""
