#!/usr/bin/env bash
# Starts a local PostgreSQL 15 cluster on 127.0.0.1:5432 (data in /tmp/porter-pg) with the role
# and database of the development settings (porter/porter). Does nothing when one already answers.
set -euo pipefail
PGBIN=/usr/lib/postgresql/15/bin
if [ ! -x "$PGBIN/pg_ctl" ]; then
  apt-get update -qq && DEBIAN_FRONTEND=noninteractive apt-get install -y -qq postgresql-15 >/dev/null
fi
if "$PGBIN/pg_isready" -h 127.0.0.1 -p 5432 -q; then exit 0; fi
DATA=/tmp/porter-pg
if [ ! -d "$DATA" ]; then
  mkdir -p "$DATA" && chown postgres "$DATA"
  su postgres -c "$PGBIN/initdb -D $DATA/data -A trust -U postgres" >/dev/null
fi
su postgres -c "$PGBIN/pg_ctl -D $DATA/data -l $DATA/log -o '-h 127.0.0.1 -p 5432 -k $DATA' -w start" >/dev/null
psql -h 127.0.0.1 -U postgres -tc "SELECT 1 FROM pg_roles WHERE rolname = 'porter'" | grep -q 1 \
  || psql -h 127.0.0.1 -U postgres -qc "CREATE ROLE porter LOGIN CREATEDB PASSWORD 'porter'"
psql -h 127.0.0.1 -U postgres -tc "SELECT 1 FROM pg_database WHERE datname = 'porter'" | grep -q 1 \
  || psql -h 127.0.0.1 -U postgres -qc "CREATE DATABASE porter OWNER porter"
