#!/usr/bin/env bash
# Serves the site on 127.0.0.1: nginx on PORT (8080) in front of Mono's FastCGI server on
# FASTCGI_PORT (PORT + 1), for the site folder SITE (src/Web). Stays in the foreground and
# stops both servers when it ends.
set -euo pipefail
here=$(cd "$(dirname "$0")" && pwd)
port=${PORT:-8080}
fastcgi_port=${FASTCGI_PORT:-$((port + 1))}
site=$(cd "${SITE:-$here/src/Web}" && pwd)
run=$(mktemp -d)
chmod 755 "$run"
sed -e "s|@PORT@|$port|g" -e "s|@FASTCGI_PORT@|$fastcgi_port|g" -e "s|@SITE@|$site|g" -e "s|@RUN@|$run|g" \
	"$here/nginx.conf" > "$run/nginx.conf"
# The code builds paths with backslashes; Mono maps them only with MONO_IOMAP=all.
MONO_IOMAP=all fastcgi-mono-server4 /applications=/:"$site"/ /socket=tcp:127.0.0.1:"$fastcgi_port" &
servers=$!
nginx -p "$run" -c "$run/nginx.conf" -e "$run/error.log" &
servers="$servers $!"
trap 'kill $servers 2>/dev/null || true; wait; rm -rf "$run"' EXIT
trap 'exit 0' INT TERM
wait -n
