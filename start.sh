#!/usr/bin/env bash
# Starts a site folder under fastcgi-mono-server4 behind nginx on 127.0.0.1 and keeps running until stopped.
# Usage: bash start.sh [PORT] [SITE]   (PORT defaults to 8080, SITE to src/ beside this script)
set -eu
port=${1:-8080}
site=$(cd "${2:-$(dirname "$0")/src}" && pwd)
run=$(mktemp -d)
# a free port on 127.0.0.1 for the FastCGI server
fcgi=$((port + 10000))
while (exec 3<>"/dev/tcp/127.0.0.1/$fcgi") 2>/dev/null; do fcgi=$((fcgi + 1)); done
cat > "$run/nginx.conf" <<CONF
daemon off;
worker_processes 1;
pid $run/nginx.pid;
error_log $run/error.log;
events { worker_connections 256; }
http {
    access_log off;
    client_max_body_size 20m;
    client_body_temp_path $run/body;
    fastcgi_temp_path $run/fastcgi;
    proxy_temp_path $run/proxy;
    scgi_temp_path $run/scgi;
    uwsgi_temp_path $run/uwsgi;
    server {
        listen 127.0.0.1:$port;
        root $site;
        location / {
            fastcgi_pass 127.0.0.1:$fcgi;
            include /etc/nginx/fastcgi_params;
            fastcgi_param PATH_INFO "";
            fastcgi_param SCRIPT_FILENAME \$document_root\$fastcgi_script_name;
        }
    }
}
CONF
pids=""
stop() { trap - EXIT INT TERM; [ -z "$pids" ] || kill $pids 2>/dev/null || true; wait 2>/dev/null || true; rm -rf "$run"; exit 0; }
trap stop EXIT INT TERM
fastcgi-mono-server4 --applications="/:$site" --socket="tcp:127.0.0.1:$fcgi" --logfile="$run/fastcgi.log" --loglevels=Standard &
pids="$!"
nginx -c "$run/nginx.conf" -p "$run" &
pids="$pids $!"
echo "site $site on http://127.0.0.1:$port/Glogin.aspx"
wait
