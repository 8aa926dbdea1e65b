#!/bin/bash
# このマシンに足りないもの（Mono、PostgreSQL、Webホスト、日本語フォント）を Debian からインストールする。
set -e
need=""
command -v mono >/dev/null || need="$need mono-complete"
command -v fastcgi-mono-server4 >/dev/null || need="$need mono-fastcgi-server4"
command -v nginx >/dev/null || [ -x /usr/sbin/nginx ] || need="$need nginx"
[ -x /usr/lib/postgresql/15/bin/postgres ] || need="$need postgresql"
[ -d /usr/share/fonts/opentype/ipafont-gothic ] || need="$need fonts-ipafont-gothic"
if [ -n "$need" ]; then
	apt-get update
	DEBIAN_FRONTEND=noninteractive apt-get install -y $need
fi
