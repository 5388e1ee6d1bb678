#!/bin/bash
# Starts the portal on http://127.0.0.1:$PORT/ (default 8080): fastcgi-mono-server4 serving
# $WEB_ROOT (default web/) at the virtual directory $APP_PATH (default /) behind nginx, both on
# 127.0.0.1. Ctrl-C stops both.
set -e
cd "$(dirname "$0")"
PORT=${PORT:-8080}
APP_PATH=${APP_PATH:-/}
[ -f web/bin/PelsaTia.dll ] || ./build.sh
ROOT=$(realpath "${WEB_ROOT:-web}")
RUN=$(mktemp -d /tmp/portal-run.XXXXXX)
chmod 755 "$RUN"
export MONO_IOMAP=all
TMPDIR="$RUN" fastcgi-mono-server4 /applications="$APP_PATH":"$ROOT" /socket=unix:"$RUN/mono.sock" /printlog=false >"$RUN/mono.log" 2>&1 &
MONO_PID=$!
sed -e "s|@PORT@|$PORT|g" -e "s|@APP@|${APP_PATH%/}/|g" -e "s|@ROOT@|$ROOT|g" -e "s|@RUN@|$RUN|g" host/nginx.conf >"$RUN/nginx.conf"
for i in $(seq 50); do [ -S "$RUN/mono.sock" ] && break; sleep 0.2; done
chmod 666 "$RUN/mono.sock"
nginx -c "$RUN/nginx.conf" -g 'daemon off;' &
NGINX_PID=$!
trap 'kill $NGINX_PID $MONO_PID 2>/dev/null; wait 2>/dev/null; rm -rf "$RUN"; exit 0' INT TERM EXIT
echo "Portal on http://127.0.0.1:$PORT/ (site root $ROOT)"
wait
