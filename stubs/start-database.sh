#!/bin/bash
# Sets up the database side of this project's development and tests, as root, from anywhere:
# installs what is missing (mono-complete, gss-ntlmssp, mariadb-server), starts MariaDB, recreates the database
# ZalriViaOfficeDatabase from database/*.sql in name order, points the host name database-server.example at this
# machine, and builds and starts stubs/SqlServer, the stand-in for Microsoft SQL Server (MariaDB does the work),
# on 127.0.0.1:1433. RESTART=1 restarts a stand-in that is already running.
# The process that then uses the library needs in its environment:
#   export NTLM_USER_FILE=<repo>/stubs/SqlServer/ntlm-user   (a made-up account for the integrated login)
#   export MONO_IOMAP=all
set -euo pipefail

repo="$(cd "$(dirname "${BASH_SOURCE[0]}")/.." && pwd)"
database=ZalriViaOfficeDatabase
server=database-server.example
log=/tmp/sqlserver-standin.log
pidfile=/tmp/sqlserver-standin.pid

missing=()
for package in mono-complete gss-ntlmssp mariadb-server; do
    dpkg-query -W -f='${Status}' "$package" 2>/dev/null | grep -q "install ok installed" || missing+=("$package")
done
if [ ${#missing[@]} -gt 0 ]; then
    echo "Installing ${missing[*]}"
    apt-get update -qq
    DEBIAN_FRONTEND=noninteractive apt-get install -y -qq "${missing[@]}" >/dev/null
fi

if ! mysqladmin ping --silent >/dev/null 2>&1; then
    service mariadb start >/dev/null 2>&1 || (nohup mysqld_safe >/dev/null 2>&1 &)
    for _ in $(seq 60); do mysqladmin ping --silent >/dev/null 2>&1 && break; sleep 1; done
    mysqladmin ping --silent >/dev/null 2>&1 || { echo "MariaDB did not start" >&2; exit 1; }
fi

# Files of some hundred MB go through, as on SQL Server (MariaDB's default packet limit is 16 MB).
mysql -e "SET GLOBAL max_allowed_packet = 1073741824;"
mysql -e "DROP DATABASE IF EXISTS $database; CREATE DATABASE $database CHARACTER SET utf8mb4;"
for file in "$repo"/database/*.sql; do
    echo "Loading database/$(basename "$file")"
    mysql "$database" < "$file" || { echo "SQL error in $file" >&2; exit 1; }
done

# The server the library connects to (RemoteDatabaseStrings.ServerWebAddress) is this machine.
grep -qE "^127\.0\.0\.1[[:space:]]+$server\$" /etc/hosts || echo "127.0.0.1 $server" >> /etc/hosts

listening() { (exec 3<>/dev/tcp/127.0.0.1/1433) 2>/dev/null; }
if [ "${RESTART:-0}" = 1 ] && [ -f "$pidfile" ] && grep -qs SqlServer.dll "/proc/$(cat "$pidfile")/cmdline"; then
    kill "$(cat "$pidfile")"
    for _ in $(seq 20); do listening || break; sleep 0.5; done
fi
if ! listening; then
    dotnet build "$repo/stubs/SqlServer/SqlServer.csproj" -c Release -o /tmp/sqlserver-standin -v quiet -nologo \
        > /tmp/sqlserver-standin-build.log || { cat /tmp/sqlserver-standin-build.log >&2; exit 1; }
    nohup dotnet /tmp/sqlserver-standin/SqlServer.dll > "$log" 2>&1 &
    echo $! > "$pidfile"
    for _ in $(seq 60); do listening && break; sleep 0.5; done
    listening || { echo "The SQL Server stand-in did not answer on 127.0.0.1:1433; see $log" >&2; exit 1; }
fi
echo "MariaDB and the SQL Server stand-in run (127.0.0.1:1433); the stand-in's log: $log"
echo "Use with: export NTLM_USER_FILE=$repo/stubs/SqlServer/ntlm-user MONO_IOMAP=all"
