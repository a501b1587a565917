#!/usr/bin/env bash
# Starts the PosApi host (002) with what it needs: the databases (scripts/db-start.sh), then the
# web part on http://127.0.0.1:8081/ (scripts/web-start.sh). Stays in the foreground until
# interrupted, then stops what it started.
set -euo pipefail
cd "$(dirname "$0")/.."
trap 'bash scripts/web-stop.sh 002_EVMETORESHOP5PosApi; bash scripts/db-stop.sh' EXIT
trap 'exit 130' INT TERM
bash scripts/db-start.sh
bash scripts/web-start.sh 002_EVMETORESHOP5PosApi 8081
echo "PosApi on http://127.0.0.1:8081/ (Ctrl+C stops it)"
while true; do
    sleep 1
done
