#!/usr/bin/env bash
# Starts this machine's stand-ins for the Azure services 002/003 reach while starting:
# Entra ID sign-in, Key Vault and Service Bus administration (server.js, HTTPS on 127.0.0.1:443) and
# messaging (amqp.js in the same process, AMQP over TLS on 127.0.0.1:5671)
# and the Redis cache (Debian's redis-server, TLS on 127.0.0.1:6380). It also makes a local CA and
# a server certificate for the hosts below, trusts the CA system-wide, and points the hosts at
# 127.0.0.1 in /etc/hosts. Safe to run again. Needs root, Node.js and openssl.
# It also starts the SMTP stand-in (stubs/smtp) for the outgoing mail, on ports 465 (SSL) and 25, the eBay
# stand-in (stubs/ebay) and the Shopify consent page stand-in (stubs/shopify).
set -euo pipefail

HERE="$(cd "$(dirname "${BASH_SOURCE[0]}")" && pwd)"
RUN="$HERE/run"
LOGIN_HOST=login.azure.example
# The hosts named in the project's code (002 Program.cs, 003 App.xaml.cs, 002 WLBackgroundServiceImpl.cs).
HOSTS="$LOGIN_HOST app-secrets-vault.example keyvault.example sample-bus.example cache.example"
# The outgoing mail host of EmailConfig (004 Types/EmailConfig.cs), served by stubs/smtp.
HOSTS="$HOSTS mail.listing-support.example"
# Service Bus: 002 names sample-bus.example, the library's MessageService messaging.example; one namespace.
SERVICEBUS_HOSTS="sample-bus.example messaging.example"
HOSTS="$HOSTS messaging.example"
HOSTS_MARK="# azure stand-ins (stubs/azure/start.sh)"
CA_NAME=azure-stand-ins-ca
# The eBay hosts named in the project's code (eBayAPIManagerType, SharedNonUIConstants), served by
# stubs/ebay/server.js on a second loopback address, since server.js already holds 127.0.0.1:443.
EBAY_HOSTS="api.ebay.com api.sandbox.ebay.com svcs.ebay.com svcs.sandbox.ebay.com open.api.ebay.com open.api.sandbox.ebay.com auth.ebay.com auth.sandbox.ebay.com"
EBAY_ADDR=127.0.0.2
EBAY_HOSTS_MARK="# ebay stand-in (stubs/azure/start.sh)"
# The shop whose admin consent page (<shop>.myshopify.com) stubs/shopify/server.js serves, on a third loopback address.
SHOPIFY_HOST="${SHOPIFY_STUB_SHOP:-stand-in-shop}.myshopify.com"
SHOPIFY_ADDR=127.0.0.3
SHOPIFY_HOSTS_MARK="# shopify stand-in (stubs/azure/start.sh)"
mkdir -p "$RUN"

# --- redis-server
if ! command -v redis-server >/dev/null 2>&1; then
  apt-get update -q
  DEBIAN_FRONTEND=noninteractive apt-get install -y -q redis-server
fi

# --- certificates: a local CA and one server certificate for all the hosts
# Each new CA gets a name of its own: .NET keeps the CRLs it fetched by issuer name (~/.dotnet/corefx), and one kept
# from an earlier CA of the same name would fail MailKit's revocation check.
if [ ! -s "$RUN/ca.key" ] || [ ! -s "$RUN/ca.crt" ]; then
  openssl req -x509 -newkey rsa:2048 -nodes -days 3650 -subj "/CN=Azure stand-ins local CA $(date +%s)" \
    -keyout "$RUN/ca.key" -out "$RUN/ca.crt" 2>/dev/null
  rm -f "$RUN/server.crt"
fi
SAN="DNS:$(echo $HOSTS $EBAY_HOSTS $SHOPIFY_HOST | sed 's/ /,DNS:/g'),IP:127.0.0.1"
if [ ! -s "$RUN/server.crt" ] || [ "$(cat "$RUN/server.san" 2>/dev/null)" != "$SAN" ]; then
  openssl req -newkey rsa:2048 -nodes -subj "/CN=$LOGIN_HOST" \
    -keyout "$RUN/server.key" -out "$RUN/server.csr" 2>/dev/null
  printf 'subjectAltName=%s\nbasicConstraints=CA:FALSE\nkeyUsage=digitalSignature,keyEncipherment\nextendedKeyUsage=serverAuth\n' "$SAN" > "$RUN/server.ext"
  openssl x509 -req -in "$RUN/server.csr" -CA "$RUN/ca.crt" -CAkey "$RUN/ca.key" -CAcreateserial \
    -days 825 -sha256 -extfile "$RUN/server.ext" -out "$RUN/server.crt" 2>/dev/null
  echo "$SAN" > "$RUN/server.san"
fi
chmod 600 "$RUN/ca.key" "$RUN/server.key"
if ! cmp -s "$RUN/ca.crt" "/usr/local/share/ca-certificates/$CA_NAME.crt"; then
  cp "$RUN/ca.crt" "/usr/local/share/ca-certificates/$CA_NAME.crt"
  update-ca-certificates >/dev/null
fi

# --- /etc/hosts (rewritten in place: it may be a bind mount)
HOSTS_LINE="127.0.0.1 $HOSTS $HOSTS_MARK"
if ! grep -qxF "$HOSTS_LINE" /etc/hosts; then
  { grep -vF "$HOSTS_MARK" /etc/hosts || true; echo "$HOSTS_LINE"; } > "$RUN/hosts.new"
  cat "$RUN/hosts.new" > /etc/hosts
  rm -f "$RUN/hosts.new"
fi
EBAY_HOSTS_LINE="$EBAY_ADDR $EBAY_HOSTS $EBAY_HOSTS_MARK"
if ! grep -qxF "$EBAY_HOSTS_LINE" /etc/hosts; then
  { grep -vF "$EBAY_HOSTS_MARK" /etc/hosts || true; echo "$EBAY_HOSTS_LINE"; } > "$RUN/hosts.new"
  cat "$RUN/hosts.new" > /etc/hosts
  rm -f "$RUN/hosts.new"
fi
SHOPIFY_HOSTS_LINE="$SHOPIFY_ADDR $SHOPIFY_HOST $SHOPIFY_HOSTS_MARK"
if ! grep -qxF "$SHOPIFY_HOSTS_LINE" /etc/hosts; then
  { grep -vF "$SHOPIFY_HOSTS_MARK" /etc/hosts || true; echo "$SHOPIFY_HOSTS_LINE"; } > "$RUN/hosts.new"
  cat "$RUN/hosts.new" > /etc/hosts
  rm -f "$RUN/hosts.new"
fi

alive() { [ -s "$1" ] && kill -0 "$(cat "$1")" 2>/dev/null; }

# --- HTTPS stand-ins (and Service Bus AMQP on 5671, whose rhea package npm installs)
[ -d "$HERE/node_modules/rhea" ] || (cd "$HERE" && npm ci --no-audit --no-fund --silent)
if alive "$RUN/server.pid"; then
  echo "server.js already running (pid $(cat "$RUN/server.pid"))"
else
  STUB_RUN_DIR="$RUN" STUB_LOGIN_HOST="$LOGIN_HOST" STUB_SERVICEBUS_HOSTS="$SERVICEBUS_HOSTS" \
    nohup node "$HERE/server.js" >> "$RUN/server.log" 2>&1 &
  echo $! > "$RUN/server.pid"
fi

# --- Redis over TLS only, without a password: 003's connection string sends a password
# placeholder, and StackExchange.Redis goes on when such a Redis answers that no password is set.
if alive "$RUN/redis.pid"; then
  echo "redis-server already running (pid $(cat "$RUN/redis.pid"))"
else
  redis-server --bind 127.0.0.1 --port 0 --tls-port 6380 \
    --tls-cert-file "$RUN/server.crt" --tls-key-file "$RUN/server.key" \
    --tls-ca-cert-file "$RUN/ca.crt" --tls-auth-clients no \
    --save "" --appendonly no --dir "$RUN" \
    --daemonize yes --pidfile "$RUN/redis.pid" --logfile "$RUN/redis.log"
fi

# --- SMTP stand-in (stubs/smtp): SSL on 465, plain on 25; mail goes to $RUN/mail. MailKit checks revocation, so
# the mail host gets a certificate of its own that names a CRL of the CA, which the stand-in serves over HTTP.
MAIL_HOST=mail.listing-support.example
if [ ! -s "$RUN/smtp.crt" ] || [ "$RUN/ca.crt" -nt "$RUN/smtp.crt" ]; then
  : > "$RUN/crl-index.txt"; echo 01 > "$RUN/crlnumber"
  printf '[ca]\ndefault_ca=crl\n[crl]\ndatabase=%s\ncrlnumber=%s\ndefault_md=sha256\ndefault_crl_days=3650\n' \
    "$RUN/crl-index.txt" "$RUN/crlnumber" > "$RUN/crl.cnf"
  openssl ca -gencrl -config "$RUN/crl.cnf" -keyfile "$RUN/ca.key" -cert "$RUN/ca.crt" -out "$RUN/ca.crl.pem" 2>/dev/null
  openssl crl -in "$RUN/ca.crl.pem" -outform DER -out "$RUN/ca.crl"
  openssl req -newkey rsa:2048 -nodes -subj "/CN=$MAIL_HOST" -keyout "$RUN/smtp.key" -out "$RUN/smtp.csr" 2>/dev/null
  printf 'subjectAltName=DNS:%s\nbasicConstraints=CA:FALSE\nkeyUsage=digitalSignature,keyEncipherment\nextendedKeyUsage=serverAuth\ncrlDistributionPoints=URI:http://%s:8465/ca.crl\n' \
    "$MAIL_HOST" "$MAIL_HOST" > "$RUN/smtp.ext"
  openssl x509 -req -in "$RUN/smtp.csr" -CA "$RUN/ca.crt" -CAkey "$RUN/ca.key" -CAcreateserial \
    -days 825 -sha256 -extfile "$RUN/smtp.ext" -out "$RUN/smtp.crt" 2>/dev/null
  chmod 600 "$RUN/smtp.key"
fi
if alive "$RUN/smtp.pid"; then
  echo "smtp stand-in already running (pid $(cat "$RUN/smtp.pid"))"
else
  [ -d "$HERE/../smtp/node_modules" ] || (cd "$HERE/../smtp" && npm ci --no-audit --no-fund --silent)
  nohup node "$HERE/../smtp/server.js" --dir "$RUN/mail" --cert "$RUN/smtp.crt" --key "$RUN/smtp.key" \
    --crl "$RUN/ca.crl" --crl-port 8465 >> "$RUN/smtp.log" 2>&1 &
  echo $! > "$RUN/smtp.pid"
fi
# --- the eBay stand-in (its state in run/ebay unless EBAY_STUB_DATA says otherwise)
if alive "$RUN/ebay.pid"; then
  echo "ebay server.js already running (pid $(cat "$RUN/ebay.pid"))"
else
  [ -d "$HERE/../ebay/node_modules" ] || (cd "$HERE/../ebay" && npm ci --no-audit --no-fund --silent)
  EBAY_STUB_ADDR="$EBAY_ADDR" EBAY_STUB_CERT_DIR="$RUN" EBAY_STUB_DATA="${EBAY_STUB_DATA:-$RUN/ebay}" \
    nohup node "$HERE/../ebay/server.js" >> "$RUN/ebay.log" 2>&1 &
  echo $! > "$RUN/ebay.pid"
fi
# --- the Shopify consent page stand-in (no state; the shop's data is the ShopifySharp stand-in's SHOPIFY_STUB_DIR)
if alive "$RUN/shopify.pid"; then
  echo "shopify server.js already running (pid $(cat "$RUN/shopify.pid"))"
else
  SHOPIFY_STUB_ADDR="$SHOPIFY_ADDR" SHOPIFY_STUB_CERT_DIR="$RUN" nohup node "$HERE/../shopify/server.js" >> "$RUN/shopify.log" 2>&1 &
  echo $! > "$RUN/shopify.pid"
fi
for _ in $(seq 1 50); do
  curl -s -o /dev/null --max-time 2 "https://api.ebay.com/ws/api.dll" && curl -s -o /dev/null --max-time 2 "https://$SHOPIFY_HOST/" && break
  sleep 0.2
done

# --- wait until both answer
for _ in $(seq 1 50); do
  if curl -s -o /dev/null --max-time 2 "https://$LOGIN_HOST/common/discovery/instance" &&
     [ -s "$RUN/redis.pid" ] && redis-cli --tls --cacert "$RUN/ca.crt" -h cache.example -p 6380 ping 2>/dev/null | grep -q PONG; then
    echo "azure stand-ins are up (logs in $RUN). Before starting 002 or 003:"
    echo "  export AZURE_AUTHORITY_HOST=https://$LOGIN_HOST/"
    exit 0
  fi
  sleep 0.2
done
echo "azure stand-ins did not come up; see $RUN/server.log and $RUN/redis.log" >&2
exit 1
