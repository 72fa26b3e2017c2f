#!/usr/bin/env bash
# Installs (when missing) and starts every stand-in the programs and tests need: MariaDB with db/ and the SQL Server
# (TDS) stand-in, the Azure stand-in service (sign-in, Power BI, Key Vault, managed identity), Azurite, SMTP.
set -euo pipefail
cd "$(dirname "$0")/.."
mkdir -p .run
export DEBIAN_FRONTEND=noninteractive
bash stubs/TdsServer/start.sh
bash scripts/start-azure-standin.sh
bash scripts/start-azurite.sh
bash scripts/start-smtp.sh
