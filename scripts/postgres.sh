#!/usr/bin/env bash
# Readies this machine's PostgreSQL for the tests and the example: installs Debian's postgresql when
# it is missing, starts its cluster and gives the login postgres the password postgres.
set -euo pipefail
if ! ls /etc/postgresql/*/main >/dev/null 2>&1; then
  apt-get update -q
  DEBIAN_FRONTEND=noninteractive apt-get install -y -q postgresql
fi
version=$(ls /etc/postgresql | sort -V | tail -n 1)
pg_ctlcluster "$version" main status >/dev/null || pg_ctlcluster "$version" main start
runuser -u postgres -- psql -qc "ALTER USER postgres PASSWORD 'postgres'"
