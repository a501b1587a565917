#!/usr/bin/env bash
# Builds the solution and runs every test. Exits non-zero when the build or a test fails.
set -euo pipefail
cd "$(dirname "$0")/.."
dotnet test EVMETOR.ESHOP5.sln
