#!/usr/bin/env bash
# Stops the SQL Server and licence server stand-ins that scripts/db-start.sh started, and
# PostgreSQL if it started it.
cd "$(dirname "$0")/.."
if [ -f .run/license.pid ]; then
    kill "$(cat .run/license.pid)" 2>/dev/null || true
    rm -f .run/license.pid
fi
if [ -f .run/sqlserver.pid ]; then
    kill "$(cat .run/sqlserver.pid)" 2>/dev/null || true
    rm -f .run/sqlserver.pid
fi
if [ -f .run/pg-started ]; then
    pg_ctlcluster 15 main stop || true
    rm -f .run/pg-started
fi
