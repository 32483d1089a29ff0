#!/usr/bin/env bash
# Builds AcreditacionWS, starts it with start.sh on free loopback ports and a fresh database loaded with
# tests/data.sql, runs the tests against it over SOAP, and stops it whatever the outcome.
set -eu
cd "$(dirname "$0")"
free_port() {
    local port
    for port in $(shuf -i 20000-60000 -n 100); do
        (exec 3<>"/dev/tcp/127.0.0.1/$port") 2>/dev/null || { echo "$port"; return; }
    done
}
export PORT=$(free_port) FCGI_PORT=$(free_port)
run=$(mktemp -d)
DB="$run/test.db" ./start.sh tests/data.sql > "$run/service.log" 2>&1 &
service=$!
trap 'kill $service 2>/dev/null; wait $service || true; rm -rf "$run"' EXIT
export SERVICE_URL="http://127.0.0.1:$PORT/Service1.asmx" WEB_ROOT="$PWD/src"
for _ in $(seq 180); do
    curl -sf -o /dev/null "$SERVICE_URL?WSDL" && break
    kill -0 $service 2>/dev/null || break
    sleep 1
done
dotnet test tests || { echo "== service log"; cat "$run/service.log"; exit 1; }
