#!/usr/bin/env bash
# Local HTTPS for the stand-ins (instead of Azure's public certificates): a local CA and a server certificate for
# localhost / 127.0.0.1 / ::1, made once with openssl, plus the CA installed into the system trust store.
#   BIHUB_CERT_DIR       where the files go (default <repo>/.run/certs, git-ignored; generated, never committed)
#   BIHUB_CERT_PASSWORD  password of server.pfx (default "bihub")
# Files: ca.crt ca.key server.crt server.key server.pfx. Idempotent: an existing valid set is kept.
set -euo pipefail
ROOT="$(cd "$(dirname "$0")/.." && pwd)"
DIR="${BIHUB_CERT_DIR:-$ROOT/.run/certs}"
PASS="${BIHUB_CERT_PASSWORD:-bihub}"
STORE=/usr/local/share/ca-certificates/bihub-ca.crt
mkdir -p "$DIR"
cd "$DIR"

valid() { [ -s "$1" ] && openssl x509 -in "$1" -noout -checkend 86400 >/dev/null 2>&1; }

if ! valid ca.crt || [ ! -s ca.key ]; then
  echo "certs: new local CA in $DIR"
  rm -f server.crt server.key server.pfx
  openssl req -x509 -newkey rsa:2048 -nodes -sha256 -days 3650 -keyout ca.key -out ca.crt \
    -subj "/CN=BI Hub local CA" \
    -addext "basicConstraints=critical,CA:TRUE" -addext "keyUsage=critical,keyCertSign,cRLSign" 2>/dev/null
fi

if ! valid server.crt || [ ! -s server.key ] || ! openssl verify -CAfile ca.crt server.crt >/dev/null 2>&1; then
  echo "certs: new server certificate for localhost, 127.0.0.1, ::1"
  openssl req -new -newkey rsa:2048 -nodes -sha256 -keyout server.key -out server.csr -subj "/CN=localhost" 2>/dev/null
  cat > server.ext <<'EOF'
basicConstraints=CA:FALSE
keyUsage=critical,digitalSignature,keyEncipherment
extendedKeyUsage=serverAuth
subjectAltName=DNS:localhost,IP:127.0.0.1,IP:::1
EOF
  openssl x509 -req -in server.csr -CA ca.crt -CAkey ca.key -CAcreateserial -days 825 -sha256 \
    -extfile server.ext -out server.crt 2>/dev/null
  rm -f server.csr server.ext ca.srl server.pfx
fi

if [ ! -s server.pfx ] || ! openssl pkcs12 -in server.pfx -passin "pass:$PASS" -noout >/dev/null 2>&1; then
  openssl pkcs12 -export -out server.pfx -inkey server.key -in server.crt -certfile ca.crt -passout "pass:$PASS"
fi
chmod 600 ca.key server.key server.pfx

# System trust store (.NET on Linux, and most other clients, trust it).
if ! cmp -s ca.crt "$STORE"; then
  SUDO=""; [ "$(id -u)" -ne 0 ] && SUDO="sudo"
  $SUDO mkdir -p "$(dirname "$STORE")"
  $SUDO cp ca.crt "$STORE"
  $SUDO update-ca-certificates >/dev/null
  echo "certs: CA installed as $STORE"
fi
echo "certs: $DIR (server.pfx password: $PASS)"
