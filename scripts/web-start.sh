#!/usr/bin/env bash
# Builds a web part and hosts it as IIS would: fastcgi-mono-server4 behind nginx, listening on
# 127.0.0.1:PORT (the FastCGI server on PORT+1000). Usage: web-start.sh PART_FOLDER PORT. Stop it with web-stop.sh PART_FOLDER.
set -euo pipefail
cd "$(dirname "$0")/.."
part=$1
port=$2
fport=$((port + 1000))
name=$(basename "$part")
run=$PWD/.run/$name
app=$PWD/$part
bash scripts/web-stop.sh "$part"
mkdir -p "$run"
# The export folder exists as on a deployed site: the services set an IIS group's rights on it only
# when they create it, and that group does not exist under Mono.
mkdir -p "$app/ExportFiles"
dotnet build "$part" -v q -nologo >/dev/null
cat > "$run/nginx.conf" <<CONF
daemon off;
pid $run/nginx.pid;
error_log $run/nginx-error.log;
events {}
http {
    access_log off;
    client_body_temp_path $run/body;
    fastcgi_temp_path $run/fcgi;
    proxy_temp_path $run/proxy;
    uwsgi_temp_path $run/uwsgi;
    scgi_temp_path $run/scgi;
    server {
        listen 127.0.0.1:$port;
        root $app;
        location / {
            fastcgi_pass 127.0.0.1:$fport;
            include /etc/nginx/fastcgi_params;
            fastcgi_param SCRIPT_FILENAME \$document_root\$fastcgi_script_name;
            fastcgi_param PATH_INFO "";
        }
    }
}
CONF
# MONO_IOMAP=all maps the Windows-style paths the code writes (log\) to the site's folders.
MONO_IOMAP=all nohup fastcgi-mono-server4 /applications=/:"$app" /socket=tcp:127.0.0.1:"$fport" > "$run/fastcgi.log" 2>&1 &
echo $! > "$run/fastcgi.pid"
nohup nginx -c "$run/nginx.conf" > "$run/nginx.log" 2>&1 &
echo $! > "$run/nginx.pid.main"
for _ in $(seq 1 60); do
    if (exec 3<>/dev/tcp/127.0.0.1/"$fport") 2>/dev/null && (exec 3<>/dev/tcp/127.0.0.1/"$port") 2>/dev/null; then
        echo "$name on http://127.0.0.1:$port/"
        exit 0
    fi
    sleep 0.5
done
echo "$name did not start; see $run" >&2
exit 1
