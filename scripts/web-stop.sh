#!/usr/bin/env bash
# Stops the web part that web-start.sh started. Usage: web-stop.sh PART_FOLDER.
cd "$(dirname "$0")/.."
run=.run/$(basename "$1")
for f in "$run/nginx.pid.main" "$run/fastcgi.pid"; do
    if [ -f "$f" ]; then
        kill "$(cat "$f")" 2>/dev/null || true
        rm -f "$f"
    fi
done
