#!/usr/bin/env bash
# Starts Debian's MariaDB (the real server, not a stand-in) in place of the vendor's MySQL database that
# MySqlDbManager reaches through MySqlConnectionString: a data folder of its own (default stubs/mariadb/run),
# 127.0.0.1:3306, database and user "wldesktop" without a password, and 004's schema
# (004_DordaNixLibrary/src/MySqlDb/schema.sql) loaded. Safe to run again. Needs root.
# Connection string: Server=127.0.0.1;Port=3306;Database=wldesktop;Uid=wldesktop
set -euo pipefail

HERE="$(cd "$(dirname "${BASH_SOURCE[0]}")" && pwd)"
DATA="${1:-$HERE/run}"
SCHEMA="$HERE/../../004_DordaNixLibrary/src/MySqlDb/schema.sql"
SOCKET="$DATA/mysqld.sock"

if ! command -v mariadbd >/dev/null 2>&1; then
  apt-get update -q
  DEBIAN_FRONTEND=noninteractive apt-get install -y -q mariadb-server
fi

mkdir -p "$DATA"
chown mysql:mysql "$DATA"
if [ ! -d "$DATA/db/mysql" ]; then
  mariadb-install-db --user=mysql --datadir="$DATA/db" --lower-case-table-names=1 --skip-test-db > "$DATA/install.log" 2>&1
fi

if [ -s "$DATA/mysqld.pid" ] && kill -0 "$(cat "$DATA/mysqld.pid")" 2>/dev/null; then
  echo "mariadbd already running (pid $(cat "$DATA/mysqld.pid"))"
else
  nohup mariadbd --no-defaults --user=mysql --datadir="$DATA/db" --lower-case-table-names=1 \
    --bind-address=127.0.0.1 --port=3306 --socket="$SOCKET" --pid-file="$DATA/mysqld.pid" \
    --log-error="$DATA/mysqld.log" > /dev/null 2>&1 &
fi

for _ in $(seq 1 100); do
  if mariadb --no-defaults --socket="$SOCKET" -u root -e "SELECT 1" >/dev/null 2>&1; then
    mariadb --no-defaults --socket="$SOCKET" -u root -e \
      "CREATE DATABASE IF NOT EXISTS wldesktop; CREATE USER IF NOT EXISTS 'wldesktop'@'127.0.0.1'; GRANT ALL ON wldesktop.* TO 'wldesktop'@'127.0.0.1';"
    mariadb --no-defaults --socket="$SOCKET" -u root wldesktop < "$SCHEMA"
    echo "mariadb is up on 127.0.0.1:3306 (data and log in $DATA)"
    exit 0
  fi
  sleep 0.2
done
echo "mariadbd did not come up; see $DATA/mysqld.log" >&2
exit 1
