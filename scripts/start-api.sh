#!/usr/bin/env bash
# Starts the stand-ins, then the user API (001) on http://127.0.0.1:5101.
set -euo pipefail
cd "$(dirname "$0")/.."
bash scripts/start-standins.sh
exec dotnet run --project 001_TELTAROBIHubAPI/TELTARO.BIHub.API.csproj
