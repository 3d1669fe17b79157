#!/bin/bash
# ./run.sh test | start (see README.md)
set -e
cd "$(dirname "$0")"
dpkg -s mono-complete mono-fastcgi-server4 nginx-light postgresql >/dev/null 2>&1 ||
  { apt-get update -q; DEBIAN_FRONTEND=noninteractive apt-get install -y -q mono-complete mono-fastcgi-server4 nginx-light postgresql; }
service postgresql start
su postgres -c "psql -qc \"alter user postgres password 'postgres'\"; createdb auditoria 2>/dev/null || true"
PGPASSWORD=postgres psql -h 127.0.0.1 -U postgres -d auditoria -q -v ON_ERROR_STOP=1 -f db/schema.sql
mcs stubs/SunatStub.cs -r:System.Web.Extensions -out:/tmp/SunatStub.exe
pkill -f SunatStub.exe || true
nohup mono /tmp/SunatStub.exe "$(sed -n 's/.*"SunatUrl" value="\([^"]*\)".*/\1/p' src/Web.config)/" stubs/sunat.txt >/dev/null 2>&1 &
dotnet build src -v q
case "$1" in
  test) dotnet test tests ;;
  start)
    nginx -s stop -p "$PWD" -c nginx.conf 2>/dev/null || true
    nginx -p "$PWD" -c nginx.conf
    exec fastcgi-mono-server4 /applications=/:"$PWD/src" /socket=tcp:127.0.0.1:9000 ;;
esac
