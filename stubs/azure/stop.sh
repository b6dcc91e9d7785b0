#!/usr/bin/env bash
# Stops the Azure stand-ins that stubs/azure/start.sh started (server.js, redis-server, the SMTP, eBay and Shopify consent stand-ins), by
# their pid files. The certificate, the trusted CA, the /etc/hosts line and the Service Bus state
# in run/ stay for the next start.
set -u
RUN="$(cd "$(dirname "${BASH_SOURCE[0]}")" && pwd)/run"
for name in server redis smtp ebay shopify; do
  pidfile="$RUN/$name.pid"
  if [ -s "$pidfile" ] && kill -0 "$(cat "$pidfile")" 2>/dev/null; then
    pid="$(cat "$pidfile")"
    kill "$pid"
    for _ in $(seq 1 25); do kill -0 "$pid" 2>/dev/null || break; sleep 0.2; done
    echo "stopped $name (pid $pid)"
  fi
  rm -f "$pidfile"
done
