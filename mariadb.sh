#!/usr/bin/env bash
# Installs and starts MariaDB where needed, and creates the database and user of src/appsettings.json.
set -e
command -v mysqld_safe >/dev/null || { apt-get update -qq && DEBIAN_FRONTEND=noninteractive apt-get install -y -qq mariadb-server; }
if ! mysqladmin ping >/dev/null 2>&1; then
  (mysqld_safe >/dev/null 2>&1 &)
  for i in $(seq 30); do mysqladmin ping >/dev/null 2>&1 && break; sleep 1; done
fi
mysql -e "CREATE DATABASE IF NOT EXISTS lowcodeservice; CREATE USER IF NOT EXISTS 'lowcode'@'localhost' IDENTIFIED BY 'lowcode'; GRANT ALL ON lowcodeservice.* TO 'lowcode'@'localhost';"
