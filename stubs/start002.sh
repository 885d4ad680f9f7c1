#!/usr/bin/env bash
# The start of 002_AppClient on this machine: starts the replacement server (stubs/WashServer) in the
# background unless port 7802 already answers, then runs the app (stubs/Host002) in the foreground on
# standard input/output with APPCLIENT_WASH_URL pointing at it (unless set).
set -euo pipefail
root="$(cd "$(dirname "$0")/.." && pwd)"
export APPCLIENT_WASH_URL="${APPCLIENT_WASH_URL:-http://localhost:7802/}"
up() { curl -s -o /dev/null --max-time 2 http://localhost:7802/api/ServerTime; }
build() { out="$(dotnet build -nologo -v q -clp:ErrorsOnly "$1" 2>&1)" || { echo "$out" >&2; exit 1; }; }
if ! up; then
  log="${TMPDIR:-/tmp}/washserver-7802.log"
  build "$root/stubs/WashServer/WashServer.csproj"
  nohup dotnet "$root/stubs/WashServer/bin/Debug/net10.0/WashServer.dll" </dev/null >"$log" 2>&1 &
  for _ in $(seq 1 120); do up && break; sleep 0.5; done
  up || { echo "WashServer did not start (see $log)" >&2; exit 1; }
fi
build "$root/stubs/Host002/Host002.csproj"
exec dotnet "$root/stubs/Host002/bin/Debug/net10.0/Host002.dll"
