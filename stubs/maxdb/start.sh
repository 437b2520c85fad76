#!/usr/bin/env bash
# Stand-in for the MaxDB server: Debian's MariaDB server with its ODBC driver.
# Installs them when missing, starts the server on 127.0.0.1:3306, creates the database
# "smart" (user smart/smart, who may also create databases named smart*), its Smart tables
# (smart.sql) and the ODBC data sources "smart" and "base" (the one that MaxDbJdbcConnectionFactory's
# URL names). Safe to run twice. Run as root.
set -euo pipefail
here=$(cd "$(dirname "$0")" && pwd)

if ! command -v mariadbd >/dev/null || [ ! -e /usr/lib/"$(uname -m)"-linux-gnu/odbc/libmaodbc.so ] || ! command -v odbcinst >/dev/null; then
  apt-get update -qq
  DEBIAN_FRONTEND=noninteractive apt-get install -y -qq mariadb-server odbc-mariadb unixodbc >/dev/null
fi

if ! mariadb-admin ping --silent >/dev/null 2>&1; then
  mkdir -p /run/mysqld && chown mysql:mysql /run/mysqld
  (setsid mariadbd-safe --user=mysql --bind-address=127.0.0.1 --port=3306 >/dev/null 2>&1 &)
  for _ in $(seq 60); do mariadb-admin ping --silent >/dev/null 2>&1 && break; sleep 1; done
  mariadb-admin ping --silent >/dev/null
fi

mariadb -uroot <<'SQL'
CREATE DATABASE IF NOT EXISTS smart;
CREATE USER IF NOT EXISTS 'smart'@'localhost' IDENTIFIED BY 'smart';
CREATE USER IF NOT EXISTS 'smart'@'127.0.0.1' IDENTIFIED BY 'smart';
GRANT ALL PRIVILEGES ON `smart%`.* TO 'smart'@'localhost';
GRANT ALL PRIVILEGES ON `smart%`.* TO 'smart'@'127.0.0.1';
FLUSH PRIVILEGES;
SQL
mariadb -uroot smart < "$here/smart.sql"

touch "$(odbcinst -j | sed -nE "s/^SYSTEM DATA SOURCES: //p")"
driver=$(odbcinst -q -d | grep -i mariadb | head -n1 | tr -d '[]')
for dsn in smart base; do
  odbcinst -u -s -l -n "$dsn" >/dev/null 2>&1 || true
  printf '[%s]\nDriver=%s\nServer=127.0.0.1\nPort=3306\nDatabase=smart\nUser=smart\nPassword=smart\n' "$dsn" "$driver" |
    odbcinst -i -s -l -r >/dev/null
done
echo "maxdb stand-in: MariaDB on 127.0.0.1:3306, ODBC DSNs smart and base"
