#!/usr/bin/env bash
# Starts Azurite (the real Blob storage emulator, npm package azurite) over HTTPS with the local certificate and
# OAuth on, and creates the export container with a managed-identity token from the Azure stand-in.
set -euo pipefail
ROOT="$(cd "$(dirname "$0")/.." && pwd)"
RUN="$ROOT/.run"; CERTS="$RUN/certs"
PORT="${AZURITE_PORT:-10000}"; CONTAINERS="${AZURITE_CONTAINERS:-exports branding}"
[ -x "$RUN/tools/node_modules/.bin/azurite-blob" ] || npm install --prefix "$RUN/tools" azurite@3.37.0 >/dev/null
if ! curl -s -o /dev/null "https://127.0.0.1:$PORT/"; then
  mkdir -p "$RUN/azurite"
  nohup "$RUN/tools/node_modules/.bin/azurite-blob" --blobHost 127.0.0.1 --blobPort "$PORT" --location "$RUN/azurite" \
    --cert "$CERTS/server.crt" --key "$CERTS/server.key" --oauth basic --skipApiVersionCheck --loose > "$RUN/azurite.log" 2>&1 &
  for _ in $(seq 60); do curl -s -o /dev/null "https://127.0.0.1:$PORT/" && break; sleep 1; done
fi
TOKEN=$(curl -sf -H "X-IDENTITY-HEADER: ${IDENTITY_HEADER:-bihub-msi-secret}" \
  "${IDENTITY_ENDPOINT:-https://localhost:5443/msi/token}?resource=https://storage.azure.com&api-version=2019-08-01" \
  | python3 -c 'import json,sys; print(json.load(sys.stdin)["access_token"])')
for CONTAINER in $CONTAINERS; do
  curl -s -o /dev/null -X PUT -H "Authorization: Bearer $TOKEN" -H "x-ms-version: 2021-08-06" \
    "https://127.0.0.1:$PORT/devstoreaccount1/$CONTAINER?restype=container"
done
echo "azurite: https://127.0.0.1:$PORT/devstoreaccount1/{$CONTAINERS}"
