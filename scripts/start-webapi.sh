#!/usr/bin/env bash
# Starts the WebApi host (003) with what it needs: the databases (scripts/db-start.sh), then the
# web part on http://127.0.0.1:8080/ (scripts/web-start.sh), whose start runs the scheduled jobs.
# Stays in the foreground until interrupted, then stops what it started.
set -euo pipefail
cd "$(dirname "$0")/.."
trap 'bash scripts/web-stop.sh 003_EVMETORESHOP5WebApiPur; bash scripts/db-stop.sh' EXIT
trap 'exit 130' INT TERM
bash scripts/db-start.sh
bash scripts/web-start.sh 003_EVMETORESHOP5WebApiPur 8080
echo "WebApi on http://127.0.0.1:8080/ (Ctrl+C stops it)"
while true; do
    sleep 1
done
