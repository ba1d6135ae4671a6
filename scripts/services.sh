#!/usr/bin/env bash
# Installs (when missing) and starts what the program needs: MariaDB and the stand-in of the outside hosts.
# Sourced by test.sh and start.sh.
set -e
ROOT="$(cd "$(dirname "${BASH_SOURCE[0]}")/.." && pwd)"
if ! command -v mariadbd >/dev/null 2>&1 || [ ! -f /usr/share/fonts/truetype/droid/DroidSansFallbackFull.ttf ]; then
  apt-get update -qq
  DEBIAN_FRONTEND=noninteractive apt-get install -y -qq mariadb-server fonts-droid-fallback >/dev/null
fi
if ! mariadb-admin ping >/dev/null 2>&1; then
  mkdir -p /run/mysqld && chown mysql:mysql /run/mysqld
  (mysqld_safe --bind-address=127.0.0.1 &) >/dev/null 2>&1 </dev/null
  for i in $(seq 1 60); do mariadb-admin ping >/dev/null 2>&1 && break; sleep 1; done
fi
mariadb -e "CREATE USER IF NOT EXISTS 'monitor'@'localhost' IDENTIFIED BY 'monitor';
  CREATE USER IF NOT EXISTS 'monitor'@'127.0.0.1' IDENTIFIED BY 'monitor';
  GRANT ALL ON *.* TO 'monitor'@'localhost'; GRANT ALL ON *.* TO 'monitor'@'127.0.0.1';
  CREATE DATABASE IF NOT EXISTS panda_monitor CHARACTER SET utf8mb4;"
if ! (exec 3<>/dev/tcp/127.0.0.1/5100) 2>/dev/null; then
  dotnet build -v q "$ROOT/stubs/PlatformStandIn" >/dev/null
  (cd "$ROOT/stubs/PlatformStandIn" && nohup dotnet run --no-build --urls http://127.0.0.1:5100 &) >/tmp/platform-standin.log 2>&1 </dev/null
  for i in $(seq 1 60); do (exec 3<>/dev/tcp/127.0.0.1/5100) 2>/dev/null && break; sleep 1; done
fi
