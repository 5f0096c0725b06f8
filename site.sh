#!/bin/bash
# Builds the site and serves it on http://127.0.0.1:$PORT (default 8080) with fastcgi-mono-server4
# behind nginx until stopped. SITE is the site root (default src/); its database
# (App_Data/site.db, from App_Data/askCode.sql) and upload folders are made when missing; nginx
# serves the uploads as plain files, so none is ever run.
set -e
cd "$(dirname "$0")"
PORT=${PORT:-8080}
dotnet build src -nologo -v q
SITE=$(realpath "${SITE:-src}")
run=$SITE/obj/nginx-$PORT
mkdir -p "$run" "$SITE/Files" "$SITE/Content/themes/Images"
[ -f "$SITE/App_Data/site.db" ] || sqlite3 "$SITE/App_Data/site.db" < "$SITE/App_Data/askCode.sql"
cat > "$run/nginx.conf" <<CONF
daemon off;
user $(id -un);
pid $run/nginx.pid;
error_log $run/error.log;
events {}
http {
    access_log off;
    client_body_temp_path $run/body;
    fastcgi_temp_path $run/fastcgi;
    proxy_temp_path $run/proxy;
    uwsgi_temp_path $run/uwsgi;
    scgi_temp_path $run/scgi;
    client_max_body_size 20m;
    server {
        listen 127.0.0.1:$PORT;
        root $SITE;
        location ~ ^/(Files|Content)/ { types {} default_type application/octet-stream; }
        location / {
            include /etc/nginx/fastcgi_params;
            fastcgi_param PATH_INFO "";
            fastcgi_param SCRIPT_FILENAME \$document_root\$fastcgi_script_name;
            fastcgi_pass 127.0.0.1:$((PORT + 1));
        }
    }
}
CONF
fastcgi-mono-server4 /applications=/:"$SITE" /socket=tcp:127.0.0.1:$((PORT + 1)) &
trap 'kill $!' EXIT
nginx -c "$run/nginx.conf"
