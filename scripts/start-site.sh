#!/bin/bash
# データベース（PostgreSQL と SQL Server の代替）を起動し、サイトをビルドして、
# fastcgi-mono-server4 (127.0.0.1:9010) とその前の nginx (127.0.0.1:8080) でサイトを動かす。
# すでに動いていれば何もしない。
set -e
cd "$(dirname "$0")/.."
root="$(pwd)"
site="$root/002_JalveRelBugManagerSite"

bash scripts/start-db.sh

mkdir -p /tmp/jalverel/temp /tmp/jalverel/nginx
dotnet build JalveRelBug.slnx

if ! (exec 3<>/dev/tcp/127.0.0.1/9010) 2>/dev/null; then
	MONO_IOMAP=all nohup fastcgi-mono-server4 /applications=/:"$site" /socket=tcp:127.0.0.1:9010 \
		/logfile=/tmp/jalverel/fastcgi-mono-server4.log >/tmp/jalverel/fastcgi-mono-server4.out 2>&1 &
	echo $! >/tmp/jalverel/fastcgi-mono-server4.pid
	for i in $(seq 1 60); do
		(exec 3<>/dev/tcp/127.0.0.1/9010) 2>/dev/null && break
		sleep 0.5
	done
fi

if ! [ -f /tmp/jalverel/nginx/nginx.pid ] || ! kill -0 "$(cat /tmp/jalverel/nginx/nginx.pid)" 2>/dev/null; then
	nginx -p "$site/" -c host/nginx.conf -e /tmp/jalverel/nginx/error.log
fi

echo http://127.0.0.1:8080/
