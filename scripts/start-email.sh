#!/usr/bin/env bash
# Starts the stand-ins, then the email service (003): both functions on the WebJobs SDK, HTTP front on http://127.0.0.1:7071.
set -euo pipefail
cd "$(dirname "$0")/.."
bash scripts/start-standins.sh
exec dotnet run --project 003_TELTAROBIHubEmailService/TELTARO.BIHub.EmailService.csproj
