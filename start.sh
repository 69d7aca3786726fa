#!/usr/bin/env bash
# Serves src/ at http://127.0.0.1:${PORT:-8080}/KUService.asmx:
# Mono's fastcgi-mono-server4 on the next port, nginx in front of it.
# The service's working directory is the directory this is run from.
set -e
src=$(cd "$(dirname "$0")/src" && pwd)
port=${PORT:-8080}
fcgi=$((port + 1))
tmp=$(mktemp -d)
cat > "$tmp/nginx.conf" <<CONF
daemon off;
pid $tmp/nginx.pid;
error_log $tmp/error.log;
events {}
http {
    access_log $tmp/access.log;
    server {
        listen 127.0.0.1:$port;
        location / {
            fastcgi_pass 127.0.0.1:$fcgi;
            include /etc/nginx/fastcgi_params;
            fastcgi_param SCRIPT_FILENAME $src\$fastcgi_script_name;
            fastcgi_param PATH_INFO "";
        }
    }
}
CONF
fastcgi-mono-server4 /applications=/:"$src" /socket=tcp:127.0.0.1:$fcgi &
fcgi_pid=$!
trap 'kill $fcgi_pid 2>/dev/null; rm -rf "$tmp"' EXIT
nginx -e "$tmp/error.log" -c "$tmp/nginx.conf"
