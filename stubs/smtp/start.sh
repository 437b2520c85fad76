#!/usr/bin/env bash
# Stand-in for the SMTP server of the alert e-mail: Debian's python3-aiosmtpd (server.py) on
# 127.0.0.1:2525 with STARTTLS, a self-signed certificate for localhost that this machine is made
# to trust, and the login of the example's EmailSettings (alerta@exemplo.local / alerta).
# Each message goes to $SMTP_MAILDIR (default /var/tmp/apiutils-smtp) as a JSON file.
# Installs what is missing; safe to run twice. Run as root.
set -euo pipefail
here=$(cd "$(dirname "$0")" && pwd)
state=/var/lib/apiutils-smtp
maildir=${SMTP_MAILDIR:-/var/tmp/apiutils-smtp}

if ! /usr/bin/python3 -c 'import aiosmtpd' 2>/dev/null || ! command -v openssl >/dev/null || ! command -v update-ca-certificates >/dev/null; then
  apt-get update -qq
  DEBIAN_FRONTEND=noninteractive apt-get install -y -qq python3-aiosmtpd openssl ca-certificates >/dev/null
fi

mkdir -p "$state" "$maildir"
if [ ! -s "$state/localhost.crt" ]; then
  openssl req -x509 -newkey rsa:2048 -nodes -days 3650 -subj "/CN=localhost" \
    -addext "subjectAltName=DNS:localhost" -keyout "$state/localhost.key" -out "$state/localhost.crt" 2>/dev/null
fi
if ! cmp -s "$state/localhost.crt" /usr/local/share/ca-certificates/apiutils-smtp-localhost.crt; then
  cp "$state/localhost.crt" /usr/local/share/ca-certificates/apiutils-smtp-localhost.crt
  update-ca-certificates >/dev/null 2>&1
fi

if ! (exec 3<>/dev/tcp/127.0.0.1/2525) 2>/dev/null; then
  (setsid /usr/bin/python3 "$here/server.py" --port 2525 --user alerta@exemplo.local --password alerta \
    --cert "$state/localhost.crt" --key "$state/localhost.key" --maildir "$maildir" >"$state/server.log" 2>&1 &)
  for _ in $(seq 30); do (exec 3<>/dev/tcp/127.0.0.1/2525) 2>/dev/null && break; sleep 0.5; done
  (exec 3<>/dev/tcp/127.0.0.1/2525) 2>/dev/null
fi
echo "smtp stand-in: 127.0.0.1:2525 (STARTTLS), mail in $maildir"
