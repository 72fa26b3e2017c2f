#!/usr/bin/env bash
# Starts the SMTP stand-in (stubs/SmtpStandIn) on 127.0.0.1:2525; received mail lands in .run/mail.
set -euo pipefail
ROOT="$(cd "$(dirname "$0")/.." && pwd)"
cd "$ROOT"
if ! (exec 3<>/dev/tcp/127.0.0.1/"${SMTP_PORT:-2525}") 2>/dev/null; then
  dotnet build -v q stubs/SmtpStandIn >/dev/null
  nohup dotnet stubs/SmtpStandIn/bin/Debug/net10.0/SmtpStandIn.dll > .run/smtp.log 2>&1 &
  for _ in $(seq 30); do (exec 3<>/dev/tcp/127.0.0.1/"${SMTP_PORT:-2525}") 2>/dev/null && break; sleep 1; done
fi
echo "smtp: 127.0.0.1:${SMTP_PORT:-2525}, mail in .run/mail"
