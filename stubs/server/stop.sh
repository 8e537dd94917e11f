#!/bin/bash
# Stops what stubs/server/start.sh started (the server stand-in).
HERE=$(cd "$(dirname "$0")" && pwd)
RUN=$HERE/run
for p in rest smtp sshd; do
  if [ -s "$RUN/$p.pid" ]; then
    pid=$(head -1 "$RUN/$p.pid")
    kill "$pid" 2>/dev/null
    for _ in $(seq 50); do ps -o stat= -p "$pid" 2>/dev/null | grep -qv Z || break; sleep 0.1; done
  fi
  rm -f "$RUN/$p.pid"
done
if [ -s "$RUN/pg/data/PG_VERSION" ]; then
  if [ "$(id -u)" = 0 ]; then runuser -u postgres -- /usr/lib/postgresql/15/bin/pg_ctl -D "$RUN/pg/data" -m fast -w stop >/dev/null 2>&1
  else /usr/lib/postgresql/15/bin/pg_ctl -D "$RUN/pg/data" -m fast -w stop >/dev/null 2>&1; fi
fi
exit 0
