#!/usr/bin/env bash
# Builds the solution and runs every test against the started databases (scripts/db-start.sh)
# and the PosApi and WebApi hosts on 127.0.0.1:8081 and :8080 (scripts/web-start.sh), then stops
# what it started. Exits non-zero when the build or a test fails.
set -euo pipefail
cd "$(dirname "$0")/.."
trap 'bash scripts/web-stop.sh 002_EVMETORESHOP5PosApi; bash scripts/web-stop.sh 003_EVMETORESHOP5WebApiPur; bash scripts/db-stop.sh' EXIT
bash scripts/db-start.sh
bash scripts/web-start.sh 002_EVMETORESHOP5PosApi 8081
bash scripts/web-start.sh 003_EVMETORESHOP5WebApiPur 8080
dotnet test EVMETOR.ESHOP5.sln "$@"
