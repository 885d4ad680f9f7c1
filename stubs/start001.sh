#!/usr/bin/env bash
# The start of 001_AppClient on this machine: makes and trusts the localhost certificate when
# missing, starts the replacement server (stubs/OperatorServer) in the background unless port 7801
# already answers, then runs the app (stubs/Host001) in the foreground on standard input/output.
set -euo pipefail
root="$(cd "$(dirname "$0")/.." && pwd)"
[ -s "$root/stubs/certs/localhost.crt" ] || bash "$root/stubs/make-cert.sh"
export APPCLIENT_DS_URL="${APPCLIENT_DS_URL:-https://localhost:7801/}"
up() { curl -sk -o /dev/null --max-time 2 https://localhost:7801/; }
build() { out="$(dotnet build -nologo -v q -clp:ErrorsOnly "$1" 2>&1)" || { echo "$out" >&2; exit 1; }; }
if ! up; then
  log="${TMPDIR:-/tmp}/operatorserver-7801.log"
  build "$root/stubs/OperatorServer/OperatorServer.csproj"
  (cd "$root/stubs/OperatorServer" && exec dotnet bin/Debug/net10.0/OperatorServer.dll) </dev/null >"$log" 2>&1 &
  for _ in $(seq 1 120); do up && break; sleep 0.5; done
  up || { echo "OperatorServer did not start (see $log)" >&2; exit 1; }
fi
build "$root/stubs/Host001/Host001.csproj"
exec dotnet "$root/stubs/Host001/bin/Debug/net10.0/Host001.dll"
