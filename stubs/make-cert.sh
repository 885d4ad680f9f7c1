#!/usr/bin/env bash
# Replacement for the service-desk server's TLS: makes a self-signed certificate for localhost
# (and 127.0.0.1) in stubs/certs/ for stubs/OperatorServer, and has this machine trust it
# (the system store, which .NET on Linux reads), so the 001 app's HTTPS calls verify it.
set -euo pipefail
dir="$(cd "$(dirname "$0")" && pwd)/certs"
crt="$dir/localhost.crt"; key="$dir/localhost.key"
sudo=""; [ "$(id -u)" = 0 ] || sudo="sudo"
if ! command -v openssl >/dev/null || ! command -v update-ca-certificates >/dev/null; then
  $sudo apt-get update -qq && $sudo apt-get install -y -qq openssl ca-certificates >/dev/null
fi
mkdir -p "$dir"
if [ ! -s "$crt" ] || [ ! -s "$key" ]; then
  openssl req -x509 -newkey rsa:2048 -nodes -sha256 -days 825 -subj "/CN=localhost" \
    -addext "subjectAltName=DNS:localhost,IP:127.0.0.1" \
    -addext "basicConstraints=critical,CA:TRUE" \
    -addext "keyUsage=critical,digitalSignature,keyEncipherment,keyCertSign" \
    -addext "extendedKeyUsage=serverAuth" \
    -keyout "$key" -out "$crt" 2>/dev/null
  echo "made $crt"
fi
if ! cmp -s "$crt" /usr/local/share/ca-certificates/appclient-localhost.crt; then
  $sudo cp "$crt" /usr/local/share/ca-certificates/appclient-localhost.crt
  $sudo update-ca-certificates >/dev/null 2>&1
  echo "trusted $crt"
fi
