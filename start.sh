#!/usr/bin/env bash
# Starts the SQL Server stand-in on a fresh SQLite file (schema.sql, then sample.sql or the data
# file given), the ASP.NET host and nginx; Ctrl-C stops all three.
# The tests set PORT, DB_PORT (the port in the site's Web.config), FCGI_PORT, SITE and RUN.
set -e
cd "$(dirname "$0")"
PORT=${PORT:-8080} DB_PORT=${DB_PORT:-14330} FCGI_PORT=${FCGI_PORT:-9000}
SITE=$(realpath "${SITE:-src}") RUN=${RUN:-$(mktemp -d)}
data=$(realpath "${1:-src/App_Data/sample.sql}")
dotnet build stubs/SqlServer -o "$RUN/sqlserver" >/dev/null
trap 'kill $(jobs -p) 2>/dev/null' EXIT
trap exit INT TERM
dotnet "$RUN/sqlserver/SqlServer.dll" "$DB_PORT" "$RUN/db.sqlite" "$SITE/App_Data/schema.sql" "$data" &
fastcgi-mono-server4 /socket=tcp:127.0.0.1:$FCGI_PORT /applications=/:$SITE &
sed "s#@RUN@#$RUN#; s#@PORT@#$PORT#; s#@SITE@#$SITE#; s#@FCGI_PORT@#$FCGI_PORT#" nginx.conf > "$RUN/nginx.conf"
nginx -c "$RUN/nginx.conf" &
echo "The site is at http://127.0.0.1:$PORT/Default.aspx"
wait
