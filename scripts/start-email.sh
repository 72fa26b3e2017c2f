#!/usr/bin/env bash
# Starts the email service (003): both functions on the WebJobs SDK, HTTP front on http://127.0.0.1:7071.
set -euo pipefail
cd "$(dirname "$0")/.."
exec dotnet run --project 003_TELTAROBIHubEmailService/TELTARO.BIHub.EmailService.csproj
