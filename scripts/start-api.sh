#!/usr/bin/env bash
# Starts the stand-ins, then the user API (001) on http://127.0.0.1:5101.
set -euo pipefail
cd "$(dirname "$0")/.."
bash scripts/start-standins.sh
# App Service app settings that Azure.Identity reads for the managed identity (export to Blob storage)
export IDENTITY_ENDPOINT="${IDENTITY_ENDPOINT:-https://localhost:5443/msi/token}" IDENTITY_HEADER="${IDENTITY_HEADER:-bihub-msi-secret}"
exec dotnet run --project 001_TELTAROBIHubAPI/TELTARO.BIHub.API.csproj
