#!/usr/bin/env bash
# Runs the library example (examples/LibraryExample) against the started databases, then stops
# what it started.
set -euo pipefail
cd "$(dirname "$0")/.."
trap 'bash scripts/db-stop.sh' EXIT
bash scripts/db-start.sh
dotnet build examples/LibraryExample -o .run/example -v q -nologo >/dev/null
mono .run/example/LibraryExample.exe
