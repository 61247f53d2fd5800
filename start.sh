#!/usr/bin/env bash
# Installs what is missing, builds, starts the database side and the site, and returns once
# http://127.0.0.1:8080/login.aspx answers. A second run stops what the first started (by its saved pids).
set -euo pipefail
cd "$(dirname "$0")"
ROOT=$PWD
RUN=$ROOT/run
export MONO_IOMAP=all DOTNET_CLI_TELEMETRY_OPTOUT=1 DOTNET_NOLOGO=1

stop() { # stop the process whose pid file is $1, and wait for it to end
  [ -f "$1" ] || return 0
  local pid; pid=$(head -n 1 "$1")
  if [ -n "$pid" ] && kill "$pid" 2>/dev/null; then
    for _ in $(seq 50); do kill -0 "$pid" 2>/dev/null || break; sleep 0.2; done
    kill -9 "$pid" 2>/dev/null || true
  fi
  rm -f "$1"
}
wait_for() { # wait until the command "$@" succeeds
  for _ in $(seq 120); do "$@" >/dev/null 2>&1 && return 0; sleep 0.5; done
  echo "start.sh: timed out waiting for: $*" >&2; return 1
}

# 1. stop what an earlier run started
stop "$RUN/nginx.pid"; stop "$RUN/mono.pid"; stop "$RUN/sqlserver.pid"
PGBIN=$(ls -d /usr/lib/postgresql/*/bin 2>/dev/null | sort -V | tail -n 1 || true)
if [ -n "$PGBIN" ] && [ -f "$RUN/pgdata/postmaster.pid" ]; then
  su postgres -c "$PGBIN/pg_ctl -D '$RUN/pgdata' -m fast -w stop" || true
fi

# 2. install what is missing
if ! command -v mono >/dev/null || ! command -v fastcgi-mono-server4 >/dev/null || ! command -v nginx >/dev/null \
   || [ ! -f /usr/lib/mono/gac/System.Web.Mvc/3.0.0.0__31bf3856ad364e35/System.Web.Mvc.dll ] || [ -z "$PGBIN" ]; then
  apt-get update -qq
  DEBIAN_FRONTEND=noninteractive apt-get install -y -qq mono-complete mono-fastcgi-server4 nginx-light postgresql >/dev/null
  PGBIN=$(ls -d /usr/lib/postgresql/*/bin | sort -V | tail -n 1)
fi

# 3. build the site (into src/bin, which the host loads)
dotnet build src/backManament_aspnet.csproj -nologo -v q

# 4. the database side: PostgreSQL (its own cluster in run/pgdata, port 5433) with a fresh User_DB from
#    db/User_DB.sql, owned by the login that Web.config names, and the SQL Server stand-in on 127.0.0.1:1433
mkdir -p "$RUN/nginx-tmp"
CONN=$(grep -o 'connectionString="[^"]*"' src/Web.config)
DB_NAME=$(sed -n 's/.*Initial Catalog=\([^;"]*\).*/\1/p' <<< "$CONN")
DB_USER=$(sed -n 's/.*User ID=\([^;"]*\).*/\1/p' <<< "$CONN")
DB_PWD=$(sed -n 's/.*Password=\([^;"]*\).*/\1/p' <<< "$CONN")
PGPORT=5433
install -d -o postgres /var/run/postgresql
if [ ! -f "$RUN/pgdata/PG_VERSION" ]; then
  install -d -o postgres -m 700 "$RUN/pgdata"
  su postgres -c "$PGBIN/initdb -D '$RUN/pgdata' -U postgres --auth-local=trust --auth-host=scram-sha-256" >/dev/null
fi
su postgres -c "$PGBIN/pg_ctl -D '$RUN/pgdata' -l '$RUN/pgdata/server.log' -w start \
  -o '-p $PGPORT -c listen_addresses=127.0.0.1 -c unix_socket_directories=/var/run/postgresql'" >/dev/null
su postgres -c "psql -q -X -p $PGPORT -d postgres -v ON_ERROR_STOP=1" <<SQL
drop database if exists "$DB_NAME" with (force);
do \$\$ begin
  if not exists (select from pg_roles where rolname = '$DB_USER') then create role "$DB_USER"; end if;
end \$\$;
alter role "$DB_USER" with login password '$DB_PWD';
create database "$DB_NAME" owner "$DB_USER";
SQL
{ echo "set role \"$DB_USER\";"; cat db/User_DB.sql; } | su postgres -c "psql -q -X -p $PGPORT -d '$DB_NAME' -v ON_ERROR_STOP=1"
dotnet build stubs/SqlServer/SqlServer.csproj -nologo -v q
dotnet stubs/SqlServer/bin/Debug/net10.0/SqlServer.dll 1433 "Host=127.0.0.1;Port=$PGPORT" > "$RUN/sqlserver.log" 2>&1 &
echo $! > "$RUN/sqlserver.pid"
wait_for bash -c 'exec 3<>/dev/tcp/127.0.0.1/1433'

# 5. the host: fastcgi-mono-server4 behind nginx on 127.0.0.1:8080
fastcgi-mono-server4 /applications=/:"$ROOT/src/" /socket=tcp:127.0.0.1:9000 > "$RUN/mono.log" 2>&1 &
echo $! > "$RUN/mono.pid"
nginx -p "$ROOT/" -c host/nginx.conf -e run/nginx-error.log > "$RUN/nginx.log" 2>&1 &
echo $! > "$RUN/nginx.pid"
wait_for curl -sf -o /dev/null http://127.0.0.1:8080/login.aspx
echo "site: http://127.0.0.1:8080/login.aspx"
