#!/bin/bash
# Builds the site and its tests, serves a copy of the site with a fresh database on
# 127.0.0.1:$PORT (default 8090), runs the tests against it, stops it and exits with their status.
set -e
cd "$(dirname "$0")"
PORT=${PORT:-8090}
dotnet build src -nologo -v q
dotnet build tests -nologo -v q
site=$(mktemp -d)
cp -r src/. "$site"
rm -rf "$site/App_Data/site.db" "$site/Files" "$site/Content" "$site/obj"
PORT=$PORT SITE=$site setsid ./site.sh > "$site/site.log" 2>&1 &
trap "kill -- -$! 2>/dev/null; rm -rf $site" EXIT
for i in $(seq 60); do curl -sf -o /dev/null "127.0.0.1:$PORT/Home/AllPosts" && break; sleep 2; done
SITE_URL=http://127.0.0.1:$PORT dotnet test tests --no-build
