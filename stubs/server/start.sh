#!/bin/bash
# Stand-in for the voice-mail server: starts its database, REST, command line (sshd) and SMTP on 127.0.0.1.
set -e
HERE=$(cd "$(dirname "$0")" && pwd)
RUN=$HERE/run
DATA=${STANDIN_DATA:-$RUN/data}
LOGIN=${STANDIN_LOGIN:-backupadmin}
PW=${STANDIN_PASSWORD:-backupadmin}
CLI_LOGIN=${STANDIN_CLI_LOGIN:-cliadmin}
CLI_PW=${STANDIN_CLI_PW:-cliadmin}
PGBIN=/usr/lib/postgresql/15/bin
PGPORT=20532
mkdir -p "$RUN/mail" "$DATA/voicefiles" "$DATA/messages" "$RUN/pg"
as_pg() { if [ "$(id -u)" = 0 ]; then runuser -u postgres -- "$@"; else "$@"; fi; }
running() { [ -s "$1" ] && ps -o stat= -p "$(head -1 "$1")" 2>/dev/null | grep -qv Z; }
wait_port() { for _ in $(seq 50); do (exec 3<>/dev/tcp/127.0.0.1/$1) 2>/dev/null && return 0; sleep 0.2; done; echo "port $1 did not open" >&2; return 1; }

# Database
[ "$(id -u)" = 0 ] && chown postgres: "$RUN/pg"
if [ ! -s "$RUN/pg/data/PG_VERSION" ]; then
  as_pg "$PGBIN/initdb" -D "$RUN/pg/data" -U postgres -E UTF8 --locale=C --auth-local=trust --auth-host=scram-sha-256 >/dev/null
fi
if ! as_pg "$PGBIN/pg_ctl" -D "$RUN/pg/data" status >/dev/null; then
  as_pg "$PGBIN/pg_ctl" -D "$RUN/pg/data" -l "$RUN/pg/server.log" -w \
    -o "-c listen_addresses=127.0.0.1 -p $PGPORT -k $RUN/pg" start >/dev/null
fi
PSQL="$PGBIN/psql -h $RUN/pg -p $PGPORT -U postgres -X -q -v ON_ERROR_STOP=1"
SUM=$(cat "$HERE"/db/*.sql 2>/dev/null | sha1sum)
if [ "$(as_pg $PSQL -d postgres -Atc "SELECT 1 FROM pg_database WHERE datname='unitydirdb'")" != 1 ] || [ "$SUM" != "$(cat "$RUN/db.sum" 2>/dev/null)" ]; then
  as_pg $PSQL -d postgres -c "SET client_min_messages=warning" -c "DROP DATABASE IF EXISTS unitydirdb WITH (FORCE)" -c "CREATE DATABASE unitydirdb"
  for f in "$HERE"/db/*.sql; do [ -e "$f" ] && as_pg $PSQL -d unitydirdb -f - < "$f"; done
  echo "$SUM" > "$RUN/db.sum"
fi
as_pg $PSQL -d unitydirdb -v login="$LOGIN" -v pw="$PW" <<'SQL'
SELECT format('CREATE ROLE %I', :'login') WHERE NOT EXISTS (SELECT 1 FROM pg_roles WHERE rolname = :'login') \gexec
ALTER ROLE :"login" LOGIN PASSWORD :'pw';
SELECT format('GRANT USAGE ON SCHEMA %1$I TO %2$I; GRANT SELECT ON ALL TABLES IN SCHEMA %1$I TO %2$I', nspname, :'login')
  FROM pg_namespace WHERE nspname NOT LIKE 'pg\_%' AND nspname <> 'information_schema' \gexec
SQL

# Data folder: a WAV for every stream file the database names, and the encryption key
Q=$(as_pg $PSQL -d unitydirdb -Atc "SELECT string_agg(format('SELECT %I::text FROM %I.%I', column_name, table_schema, table_name), ' UNION ')
  FROM information_schema.columns WHERE table_schema NOT IN ('pg_catalog','information_schema') AND lower(column_name) IN ('streamfile','voicename','voicefile')")
[ -s "$RUN/tone.wav" ] || python3 - "$RUN/tone.wav" <<'PY'
import math, struct, sys, wave
w = wave.open(sys.argv[1], "wb"); w.setnchannels(1); w.setsampwidth(2); w.setframerate(8000)
w.writeframes(b"".join(struct.pack("<h", int(8000 * math.sin(2 * math.pi * 440 * i / 8000))) for i in range(4000))); w.close()
PY
if [ -n "$Q" ]; then
  as_pg $PSQL -d unitydirdb -Atc "$Q" | while IFS= read -r f; do
    f=$(basename -- "$f" 2>/dev/null) || continue
    if [ -n "$f" ] && [ ! -e "$DATA/voicefiles/$f" ]; then cp "$RUN/tone.wav" "$DATA/voicefiles/$f"; fi
  done
fi
[ -s "$DATA/key" ] || openssl rand -hex 16 | tr -d '\n' > "$DATA/key"

# REST over HTTPS
if [ ! -s "$RUN/rest.crt" ]; then
  openssl req -x509 -newkey rsa:2048 -nodes -days 3650 -subj /CN=127.0.0.1 -keyout "$RUN/rest.key" -out "$RUN/rest.crt" 2>/dev/null
fi
if ! running "$RUN/rest.pid"; then
  STANDIN_DATA="$DATA" PGPORT=$PGPORT setsid python3 "$HERE/rest.py" "$RUN" >"$RUN/rest.log" 2>&1 < /dev/null &
  echo $! > "$RUN/rest.pid"
fi

# SMTP
if ! running "$RUN/smtp.pid"; then
  setsid python3 "$HERE/smtp.py" "$RUN/mail" >"$RUN/smtp.log" 2>&1 < /dev/null &
  echo $! > "$RUN/smtp.pid"
fi

# Command line: a local user whose SSH sessions run cli.sh
id "$CLI_LOGIN" >/dev/null 2>&1 || useradd -M -d / -s /bin/bash "$CLI_LOGIN"
echo "$CLI_LOGIN:$CLI_PW" | chpasswd
[ -s "$RUN/ssh_host_ed25519_key" ] || ssh-keygen -q -t ed25519 -N '' -f "$RUN/ssh_host_ed25519_key"
cat > "$RUN/sshd_config" <<CFG
Port 22
ListenAddress 127.0.0.1
HostKey $RUN/ssh_host_ed25519_key
PidFile $RUN/sshd.pid
UsePAM no
PasswordAuthentication yes
PermitRootLogin no
AllowUsers $CLI_LOGIN
ForceCommand $HERE/cli.sh
X11Forwarding no
PrintMotd no
PrintLastLog no
CFG
mkdir -p /run/sshd
running "$RUN/sshd.pid" || /usr/sbin/sshd -f "$RUN/sshd_config" -E "$RUN/sshd.log"

wait_port 8443; wait_port 25; wait_port 22
echo "stand-in running: database 127.0.0.1:$PGPORT, REST https://127.0.0.1:8443/vmrest/, SSH 127.0.0.1:22, SMTP 127.0.0.1:25"
