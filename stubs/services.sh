#!/usr/bin/env bash
# Installs (when missing) and starts what the workers use here, each from a folder of its own:
# MariaDB in MSSQL mode on 127.0.0.1:3306 as SQL Server's stand-in, loaded with the schema (afresh on each run)
# and the user of the README's connection string, and dovecot as the POP3 server (dovecot.conf, dovecot-plain.conf).
set -e
cd "$(dirname "$0")"
dir=/tmp/peldevio-messages
sock=$dir/mariadb.sock

if ! command -v mariadbd >/dev/null || ! command -v dovecot >/dev/null || [ ! -d /usr/lib/python3/dist-packages/aiosmtpd ]; then
	apt-get update -q
	DEBIAN_FRONTEND=noninteractive apt-get install -y -q mariadb-server dovecot-pop3d python3-aiosmtpd
fi

if ! mariadb-admin --socket=$sock ping >/dev/null 2>&1; then
	mkdir -p $dir
	[ -d $dir/db ] || mariadb-install-db --datadir=$dir/db --user=root --skip-test-db >/dev/null
	mariadbd --no-defaults --datadir=$dir/db --socket=$sock --port=3306 --bind-address=127.0.0.1 --user=root --sql-mode=MSSQL >$dir/mariadb.log 2>&1 &
	until mariadb-admin --socket=$sock ping >/dev/null 2>&1; do sleep 1; done
fi
mariadb --socket=$sock <../src/Peldevio.Afx.WinService.Messages/Schema.sql
mariadb --socket=$sock -e "CREATE USER IF NOT EXISTS messages@'127.0.0.1' IDENTIFIED BY 'messages';
	GRANT ALL ON dbo.* TO messages@'127.0.0.1'; GRANT ALL ON [System].* TO messages@'127.0.0.1';"

if ! pgrep -x dovecot >/dev/null; then
	mkdir -p $dir/pop3/receiver/Maildir/{cur,new,tmp}
	echo 'receiver:{PLAIN}secret' >$dir/pop3/passwd
	chown -R mail:mail $dir/pop3
	dovecot -c dovecot.conf
	dovecot -c dovecot-plain.conf
fi
