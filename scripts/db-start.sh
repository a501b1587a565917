#!/usr/bin/env bash
# Starts the databases: Debian's PostgreSQL cluster and the SQL Server stand-in
# (stubs/SqlServer) on 127.0.0.1,14330, with each db/CATALOG.sql loaded afresh into CATALOG; and the
# licence server stand-in (stubs/LicenseServer, always refuses) on 127.0.0.1:8090 for the PosApi.
# Stop them with scripts/db-stop.sh.
set -euo pipefail
cd "$(dirname "$0")/.."
port=${SQLSERVER_PORT:-14330}
mkdir -p .run
if pg_lsclusters -h | grep -q "^15 *main .*down"; then
    pg_ctlcluster 15 main start
    touch .run/pg-started
fi
if ! su postgres -c "psql -tAc \"select 1 from pg_roles where rolname='root'\"" | grep -q 1; then
    su postgres -c "createuser -s root"
fi
if [ -f .run/sqlserver.pid ]; then
    kill "$(cat .run/sqlserver.pid)" 2>/dev/null || true
    sleep 1
fi
if (exec 3<>/dev/tcp/127.0.0.1/"$port") 2>/dev/null; then
    echo "port $port is taken: stop what listens there first" >&2
    exit 1
fi
lport=${LICENSE_PORT:-8090}
if [ -f .run/license.pid ]; then
    kill "$(cat .run/license.pid)" 2>/dev/null || true
    rm -f .run/license.pid
    sleep 1
fi
if (exec 3<>/dev/tcp/127.0.0.1/"$lport") 2>/dev/null; then
    echo "port $lport is taken: stop what listens there first" >&2
    exit 1
fi
dotnet build stubs/LicenseServer/LicenseServer.csproj -o .run/license -v q -nologo >/dev/null
nohup dotnet .run/license/LicenseServerStandIn.dll --port "$lport" > .run/license.log 2>&1 &
echo $! > .run/license.pid
dotnet build stubs/SqlServer/SqlServer.csproj -o .run/sqlserver -v q -nologo >/dev/null
args=(--port "$port")
for f in db/*.sql; do
    [ -e "$f" ] || continue
    catalog=$(basename "$f" .sql)
    dropdb --if-exists --force "${catalog,,}"
    args+=(--init "$catalog=$f")
done
nohup dotnet .run/sqlserver/SqlServerStandIn.dll "${args[@]}" > .run/sqlserver.log 2>&1 &
echo $! > .run/sqlserver.pid
for _ in $(seq 1 120); do
    if (exec 3<>/dev/tcp/127.0.0.1/"$port") 2>/dev/null; then
        echo "SQL Server stand-in on 127.0.0.1,$port"
        exit 0
    fi
    if ! kill -0 "$(cat .run/sqlserver.pid)" 2>/dev/null; then
        cat .run/sqlserver.log >&2
        exit 1
    fi
    sleep 0.5
done
echo "the SQL Server stand-in did not start" >&2
exit 1
