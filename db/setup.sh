#!/bin/bash
# Startet MariaDB (falls nötig), legt Datenbank und Benutzer an, lädt db/schema.sql und legt dessen Dokumentenordner an.
# Datenbank, Benutzer und Passwort: $CRRUN12_DB (crrun12), $CRRUN12_USER (crrun12), $CRRUN12_PW (crrun12).
set -e
DB=${CRRUN12_DB:-crrun12}; DBUSER=${CRRUN12_USER:-crrun12}; PW=${CRRUN12_PW:-crrun12}
if ! mysqladmin ping >/dev/null 2>&1; then
	service mariadb start >/dev/null || (mysqld_safe >/dev/null 2>&1 &)
	for i in $(seq 30); do mysqladmin ping >/dev/null 2>&1 && break; sleep 1; done
fi
mysql <<SQL
CREATE DATABASE IF NOT EXISTS $DB;
CREATE USER IF NOT EXISTS '$DBUSER'@'localhost' IDENTIFIED BY '$PW';
GRANT ALL ON $DB.* TO '$DBUSER'@'localhost';
SQL
mysql "$DB" < "$(dirname "$0")/schema.sql"
mkdir -p "$(mysql -N "$DB" -e "SELECT PARAMTEXT1 FROM gevparam WHERE PARAMNAME='DOKUMENTE' AND PARAMVARIANTE='PFAD'")"
