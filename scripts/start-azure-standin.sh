#!/usr/bin/env bash
# Starts the Azure stand-in service (stubs/AzureStandIn: Azure AD, managed identity, Power BI, ARM capacities, Key Vault)
# in the background on https://127.0.0.1:5443 (also https://localhost:5443) and waits until it answers.
#   AZURE_STANDIN_URL  listen address (default https://127.0.0.1:5443; passed as StandIn__Url)
#   BIHUB_CERT_DIR     certificates (see certs.sh)
# Log: .run/azure-standin.log, pid: .run/azure-standin.pid. Stop: kill "$(cat .run/azure-standin.pid)".
set -euo pipefail
ROOT="$(cd "$(dirname "$0")/.." && pwd)"
RUN="$ROOT/.run"
URL="${AZURE_STANDIN_URL:-https://127.0.0.1:5443}"
export BIHUB_CERT_DIR="${BIHUB_CERT_DIR:-$RUN/certs}"
mkdir -p "$RUN"

answers() { curl -fsS --max-time 2 "$URL/" >/dev/null 2>&1; }

if [ -f "$RUN/azure-standin.pid" ] && kill -0 "$(cat "$RUN/azure-standin.pid")" 2>/dev/null && answers; then
  echo "azure stand-in: already running at $URL (pid $(cat "$RUN/azure-standin.pid"))"; exit 0
fi

bash "$ROOT/scripts/certs.sh"
PROJ="$ROOT/stubs/AzureStandIn"
dotnet build "$PROJ/AzureStandIn.csproj" -c Release -nologo -v q -o "$RUN/azure-standin-bin" >"$RUN/azure-standin-build.log" 2>&1 \
  || { cat "$RUN/azure-standin-build.log"; exit 1; }

# content root = the project folder, so its appsettings.json is the one read
cd "$PROJ"
StandIn__Url="$URL" nohup dotnet "$RUN/azure-standin-bin/AzureStandIn.dll" --contentRoot "$PROJ" >"$RUN/azure-standin.log" 2>&1 &
echo $! >"$RUN/azure-standin.pid"

for _ in $(seq 1 60); do
  if answers; then echo "azure stand-in: running at $URL (pid $(cat "$RUN/azure-standin.pid"), log $RUN/azure-standin.log)"; exit 0; fi
  kill -0 "$(cat "$RUN/azure-standin.pid")" 2>/dev/null || break
  sleep 0.5
done
echo "azure stand-in: did not answer at $URL" >&2
tail -n 30 "$RUN/azure-standin.log" >&2
exit 1
