#!/bin/bash
# Serves the site on 127.0.0.1:8080: nginx in front of Mono's FastCGI server on 127.0.0.1:9000.
# Both run in this script's process group, so signalling the group stops both; Ctrl-C does too.
trap 'kill 0' INT
cd "$(dirname "$0")"
export MONO_IOMAP=all
fastcgi-mono-server4 /applications=/:"$PWD/src" /socket=tcp:127.0.0.1:9000 &
nginx -p "$PWD/" -c nginx.conf -e stderr &
wait
