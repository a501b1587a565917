#!/usr/bin/env bash
# Builds the solution and runs every test against the started databases (scripts/db-start.sh),
# then stops what it started. Exits non-zero when the build or a test fails.
set -euo pipefail
cd "$(dirname "$0")/.."
trap 'bash scripts/db-stop.sh' EXIT
bash scripts/db-start.sh
dotnet test EVMETOR.ESHOP5.sln "$@"
