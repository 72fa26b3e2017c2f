#!/usr/bin/env bash
# Starts the stand-ins, then the Admin API (002) on http://127.0.0.1:5102. Its licence check refuses every request here (see README).
set -euo pipefail
cd "$(dirname "$0")/.."
bash scripts/start-standins.sh
# App Service app settings that the Azure libraries read from the environment: ARM endpoint (PowerBIDedicated
# stand-in library) and managed identity (blob), both the Azure stand-in; the ARM credential's sign-in host is the
# setting CapacityDetails:CredentialOptions.
export AZURE_RESOURCE_MANAGER_ENDPOINT="${AZURE_RESOURCE_MANAGER_ENDPOINT:-https://localhost:5443/}"
export IDENTITY_ENDPOINT="${IDENTITY_ENDPOINT:-https://localhost:5443/msi/token}" IDENTITY_HEADER="${IDENTITY_HEADER:-bihub-msi-secret}"
exec dotnet run --project 002_Models/TELTARO.BIHub.API.Admin.csproj
