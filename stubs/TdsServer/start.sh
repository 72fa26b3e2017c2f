# Stands in for SQL Server (TDS) over MariaDB: starts MariaDB (database + login), loads db/*.sql, builds and starts the TDS server.
# Run it with bash (it has no #! line so that its first line can say what it is): bash stubs/TdsServer/start.sh
# Idempotent: whatever already runs is left running; the schema is reloaded only when db/*.sql changed (or TDS_RELOAD=1).
# Settings (env): TDS_LISTEN (127.0.0.1:1433), TDS_USER / TDS_PASSWORD (SQL login, bihub/bihub),
#   BIHUB_DB / BIHUB_DB_USER / BIHUB_DB_PASSWORD (MariaDB database and login, bihub/bihub/bihub),
#   TDS_MARIADB (full MySqlConnector connection string, overrides the three above), TDS_LOG (<repo>/.run/tdsserver.log),
#   TDS_SCHEMA_DIR (folder of *.sql to load, <repo>/db).
set -euo pipefail
HERE="$(cd "$(dirname "$0")" && pwd)"
ROOT="$(cd "$HERE/../.." && pwd)"
LISTEN="${TDS_LISTEN:-127.0.0.1:1433}"
DB_NAME="${BIHUB_DB:-bihub}"
DB_USER="${BIHUB_DB_USER:-bihub}"
DB_PASS="${BIHUB_DB_PASSWORD:-bihub}"
LOG="${TDS_LOG:-$ROOT/.run/tdsserver.log}"
SCHEMA_DIR="${TDS_SCHEMA_DIR:-$ROOT/db}"
export TDS_LISTEN="$LISTEN"
export TDS_MARIADB="${TDS_MARIADB:-Server=127.0.0.1;Port=3306;User ID=$DB_USER;Password=$DB_PASS;Database=$DB_NAME}"

wait_for() { # wait_for <seconds> <command...>
  local n=$1; shift
  for _ in $(seq "$n"); do "$@" >/dev/null 2>&1 && return 0; sleep 1; done
  "$@"
}
port_open() { (exec 3<>"/dev/tcp/${LISTEN%:*}/${LISTEN##*:}") 2>/dev/null; }

# 1. MariaDB server
if ! command -v mariadbd >/dev/null && ! command -v mysqld >/dev/null; then
  apt-get install -y mariadb-server || { apt-get update && apt-get install -y mariadb-server; }
fi
if ! mariadb-admin ping --silent >/dev/null 2>&1; then
  service mariadb start >/dev/null 2>&1 || (nohup mysqld_safe >/dev/null 2>&1 &)
  wait_for 60 mariadb-admin ping --silent
fi

# 2. database and login
mariadb -uroot <<SQL
CREATE DATABASE IF NOT EXISTS \`$DB_NAME\` CHARACTER SET utf8mb4 COLLATE utf8mb4_general_ci;
CREATE USER IF NOT EXISTS '$DB_USER'@'localhost' IDENTIFIED BY '$DB_PASS';
CREATE USER IF NOT EXISTS '$DB_USER'@'127.0.0.1' IDENTIFIED BY '$DB_PASS';
GRANT ALL PRIVILEGES ON \`$DB_NAME\`.* TO '$DB_USER'@'localhost';
GRANT ALL PRIVILEGES ON \`$DB_NAME\`.* TO '$DB_USER'@'127.0.0.1';
SQL

# 3. schema: every db/*.sql in name order, when their checksum differs from the one noted in the database comment
if compgen -G "$SCHEMA_DIR/*.sql" >/dev/null; then
  SUM="schema $(cat "$SCHEMA_DIR"/*.sql | sha256sum | cut -c1-64)"
  HAVE="$(mariadb -uroot -N -e "SELECT SCHEMA_COMMENT FROM information_schema.SCHEMATA WHERE SCHEMA_NAME='$DB_NAME'")"
  if [ "$HAVE" != "$SUM" ] || [ "${TDS_RELOAD:-0}" = 1 ]; then
    for f in "$SCHEMA_DIR"/*.sql; do
      echo "start.sh: loading $f into $DB_NAME"
      mariadb -uroot "$DB_NAME" < "$f"
    done
    mariadb -uroot -e "ALTER DATABASE \`$DB_NAME\` COMMENT '$SUM'"
  fi
fi

# 4. the TDS server
if port_open; then
  echo "start.sh: something already answers on $LISTEN (left as it is)"
  exit 0
fi
mkdir -p "$(dirname "$LOG")"
dotnet build "$HERE/TdsServer.csproj" -c Release -nologo -v q -o "$HERE/bin/out" >/dev/null
nohup dotnet "$HERE/bin/out/TdsServer.dll" >>"$LOG" 2>&1 &
echo "start.sh: TdsServer pid $! (log $LOG)"
wait_for 60 port_open
echo "start.sh: SQL Server stand-in answers on $LISTEN (SQL login ${TDS_USER:-bihub}), MariaDB database $DB_NAME"
