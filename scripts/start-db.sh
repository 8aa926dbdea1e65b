#!/bin/bash
# PostgreSQL (/tmp/jalverel/pg, 127.0.0.1:54329) と SQL Server の代替 (stubs/SqlServer, 127.0.0.1:14330) を起動する。
# すでに動いていれば何もしない。
set -e
cd "$(dirname "$0")/.."
PGBIN=/usr/lib/postgresql/15/bin
DIR=/tmp/jalverel
PGDATA=$DIR/pg
PORT=14330

listening() { (exec 3<>/dev/tcp/127.0.0.1/$1) 2>/dev/null; }

as_pg() { if [ "$(id -u)" = 0 ]; then runuser -u postgres -- "$@"; else "$@"; fi; }

mkdir -p $DIR
chmod 777 $DIR
if [ ! -f $PGDATA/PG_VERSION ]; then
	mkdir -p $PGDATA
	[ "$(id -u)" = 0 ] && chown postgres: $PGDATA
	as_pg $PGBIN/initdb -D $PGDATA -U postgres -A trust -E UTF8 --locale=C >/dev/null
fi
if ! as_pg $PGBIN/pg_ctl -D $PGDATA status >/dev/null 2>&1; then
	as_pg $PGBIN/pg_ctl -D $PGDATA -l $DIR/pg.log -w \
		-o "-h 127.0.0.1 -p 54329 -k $PGDATA" start >/dev/null
fi
if ! $PGBIN/psql -h 127.0.0.1 -p 54329 -U postgres -tAc "SELECT 1 FROM pg_database WHERE datname = 'jalverelbug'" | grep -q 1; then
	$PGBIN/createdb -h 127.0.0.1 -p 54329 -U postgres -T template0 jalverelbug
fi

if ! listening $PORT; then
	dotnet build stubs/SqlServer/SqlServer.csproj -c Release -o $DIR/sqlserver-bin >$DIR/sqlserver-build.log 2>&1 \
		|| { tail -20 $DIR/sqlserver-build.log >&2; exit 1; }
	setsid nohup dotnet $DIR/sqlserver-bin/SqlServer.dll $PORT "$PWD/001_JalveRelBugDBObjects/sql/schema.sql" \
		</dev/null >>$DIR/sqlserver.log 2>&1 &
	for i in $(seq 1 60); do
		listening $PORT && break
		sleep 0.5
	done
	listening $PORT || { echo "SQL Server stand-in did not start (see $DIR/sqlserver.log)" >&2; exit 1; }
fi
