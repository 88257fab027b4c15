#!/usr/bin/env bash
# SQL Server stand-in: prepares MariaDB (database slamx with schema and sample data, slamx_test with
# the schema only, user standin/standin), then builds and starts the stand-in unless its port is taken.
set -e
dir=$(cd "$(dirname "$0")" && pwd)
port=${STANDIN_PORT:-1433}
log=${TMPDIR:-/tmp}/standin.log
export PATH=$PATH:/usr/sbin

if ! command -v mariadbd >/dev/null || ! command -v mariadb >/dev/null; then
  apt-get update
  DEBIAN_FRONTEND=noninteractive apt-get install -y mariadb-server
fi
up() { mariadb -e 'select 1' >/dev/null 2>&1; }
up || service mariadb start
for _ in $(seq 30); do up && break; sleep 1; done
up || { echo "MariaDB did not start" >&2; exit 1; }

mariadb <<'SQL'
CREATE USER IF NOT EXISTS 'standin'@'localhost' IDENTIFIED BY 'standin';
CREATE USER IF NOT EXISTS 'standin'@'127.0.0.1' IDENTIFIED BY 'standin';
GRANT ALL ON *.* TO 'standin'@'localhost', 'standin'@'127.0.0.1';
DROP DATABASE IF EXISTS slamx;
CREATE DATABASE slamx;
DROP DATABASE IF EXISTS slamx_test;
CREATE DATABASE slamx_test;
SQL
mariadb slamx <"$dir/schema.sql"
mariadb slamx <"$dir/sample-data.sql"
mariadb slamx_test <"$dir/schema.sql"

listening() { (: <"/dev/tcp/127.0.0.1/$port") 2>/dev/null; }
listening && exit 0
dotnet build "$dir" -c Release -o "$dir/bin/run" -nologo -v q
setsid nohup dotnet "$dir/bin/run/SqlServerStandIn.dll" >"$log" 2>&1 </dev/null &
pid=$!
for _ in $(seq 60); do
  listening && exit 0
  kill -0 "$pid" 2>/dev/null || break
  sleep 1
done
cat "$log" >&2
echo "The stand-in is not listening on port $port" >&2
exit 1
