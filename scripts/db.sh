#!/bin/bash
# MariaDB for the API and the tests (run as root): installs and starts it, creates the user perf/perf.
# `db.sh reset [dbname]` drops and recreates the database (default performance) from schema.sql and seed.sql.
# `db.sh his [dbname]` drops and recreates the HIS stand-in (default his) from scripts/his*.sql.
set -euo pipefail
cd "$(dirname "$0")/.."

if [ ! -x /usr/sbin/mariadbd ]; then
  apt-get update -q
  DEBIAN_FRONTEND=noninteractive apt-get install -y -q mariadb-server
fi

if ! mariadb -e 'select 1' >/dev/null 2>&1; then
  install -d -o mysql -g mysql /run/mysqld
  [ -d /var/lib/mysql/mysql ] || mariadb-install-db --user=mysql --datadir=/var/lib/mysql >/dev/null
  setsid /usr/sbin/mariadbd --user=mysql </dev/null >>/tmp/mariadbd.log 2>&1 &
  for _ in $(seq 60); do
    mariadb -e 'select 1' >/dev/null 2>&1 && break
    sleep 1
  done
  mariadb -e 'select 1' >/dev/null || { tail -20 /tmp/mariadbd.log; exit 1; }
fi

for host in 127.0.0.1 localhost; do
  mariadb -e "CREATE USER IF NOT EXISTS 'perf'@'$host' IDENTIFIED BY 'perf'; GRANT ALL ON *.* TO 'perf'@'$host';"
done

if [ "${1:-}" = reset ]; then
  db=${2:-performance}
  mariadb -e "DROP DATABASE IF EXISTS \`$db\`; CREATE DATABASE \`$db\` CHARACTER SET utf8mb4;"
  mariadb "$db" < Performance.EntityModels/schema.sql
  mariadb "$db" < Performance.EntityModels/seed.sql
fi

if [ "${1:-}" = his ]; then
  db=${2:-his}
  mariadb -e "DROP DATABASE IF EXISTS \`$db\`; CREATE DATABASE \`$db\` CHARACTER SET utf8mb4;"
  for f in scripts/his*.sql; do mariadb "$db" < "$f"; done
fi
