#!/usr/bin/env bash
# Builds and starts AcreditacionWS here: the SQL Server stand-in (stubs/SqlServer) on DB, fastcgi-mono-server4
# on the web root src/, and nginx on 127.0.0.1:PORT. Ctrl-C stops what it started.
# Usage: [PORT=8080] [FCGI_PORT=9000] [DB=db/acreditacion.db] ./start.sh [DATA.sql ...]
set -eu
cd "$(dirname "$0")"
PORT=${PORT:-8080}
FCGI_PORT=${FCGI_PORT:-9000}
DB=${DB:-db/acreditacion.db}
DB_PORT=$(sed -n 's/.*Data Source=127\.0\.0\.1,\([0-9]*\).*/\1/p' src/Web.config)
export MONO_IOMAP=all
dotnet build -nologo -v q src
dotnet build -nologo -v q stubs/SqlServer
run=$(mktemp -d)
trap 'kill $(jobs -p) 2>/dev/null; wait; rm -rf "$run"' EXIT
trap 'exit 130' INT TERM
dotnet stubs/SqlServer/bin/Debug/net10.0/SqlServer.dll "$DB_PORT" "$DB" db/schema.sql "$@" &
fastcgi-mono-server4 /applications=/:"$PWD/src" /socket=tcp:127.0.0.1:"$FCGI_PORT" &
sed -e "s|@PORT@|$PORT|; s|@FCGI_PORT@|$FCGI_PORT|; s|@WEBROOT@|$PWD/src|" nginx.conf > "$run/nginx.conf"
nginx -p "$run" -c "$run/nginx.conf" &
echo "AcreditacionWS: http://127.0.0.1:$PORT/Service1.asmx"
wait -n
