#!/usr/bin/env bash
# Builds the solution, starts what the tests need and runs every test.
set -euo pipefail
cd "$(dirname "$0")/.."
dotnet build BIHub.slnx
bash scripts/start-standins.sh
dotnet test BIHub.slnx --no-build
