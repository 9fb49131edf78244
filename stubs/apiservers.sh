#!/usr/bin/env bash
# Starts/stops the stand-in for the WeChat Work, DingTalk and JPush HTTPS APIs (stubs/ApiServers):
# points qyapi.weixin.qq.com, oapi.dingtalk.com and api.jpush.cn at 127.0.0.1 in /etc/hosts, makes a
# CA and a server certificate for those names with openssl, puts the CA into Mono's trust store
# (cert-sync), and runs the stand-in on https://127.0.0.1:443. stop undoes all of it.
# usage (as root): stubs/apiservers.sh start|stop     files and log: $APISTANDIN_DIR (default /tmp/apistandin)
set -euo pipefail
HERE=$(cd "$(dirname "$0")" && pwd)
CMD=${1:-start}; DIR=${APISTANDIN_DIR:-/tmp/apistandin}
HOSTS="qyapi.weixin.qq.com oapi.dingtalk.com api.jpush.cn"; MARK="# apiservers stand-in"
MONOCERTS="/usr/share/.mono/certs/Trust /usr/share/.mono/new-certs/Trust"

stop() {
  if [ -f "$DIR/standin.pid" ]; then kill "$(cat "$DIR/standin.pid")" 2>/dev/null || true; rm -f "$DIR/standin.pid"; fi
  if [ -f "$DIR/trusted" ]; then xargs -r rm -f <"$DIR/trusted"; rm -f "$DIR/trusted"; fi
  if grep -q "$MARK" /etc/hosts; then grep -v "$MARK" /etc/hosts >"$DIR/hosts.tmp" || true; cat "$DIR/hosts.tmp" >/etc/hosts; rm -f "$DIR/hosts.tmp"; fi
}

mkdir -p "$DIR"
if [ "$CMD" = stop ]; then stop; exit 0; fi
stop
# the names reach loopback before anything can call them
echo "127.0.0.1 $HOSTS $MARK" >>/etc/hosts
# a CA of its own and a certificate for the three names, signed by it
san=$(for h in $HOSTS; do printf 'DNS:%s,' "$h"; done)
openssl req -x509 -newkey rsa:2048 -nodes -days 30 -subj "/CN=apiservers stand-in CA" \
  -addext "basicConstraints=critical,CA:TRUE" -addext "keyUsage=critical,keyCertSign,cRLSign" \
  -keyout "$DIR/ca.key" -out "$DIR/ca.pem" 2>/dev/null
openssl req -newkey rsa:2048 -nodes -subj "/CN=qyapi.weixin.qq.com" -keyout "$DIR/server.key" -out "$DIR/server.csr" 2>/dev/null
printf 'subjectAltName=%s\nextendedKeyUsage=serverAuth\nbasicConstraints=CA:FALSE\n' "${san%,}" >"$DIR/server.ext"
openssl x509 -req -in "$DIR/server.csr" -CA "$DIR/ca.pem" -CAkey "$DIR/ca.key" -CAcreateserial -days 30 \
  -extfile "$DIR/server.ext" -out "$DIR/server.pem" 2>/dev/null
# Mono's trust store: note the files cert-sync adds so stop removes just those
mkdir -p $MONOCERTS
before=$(find $MONOCERTS -type f | sort)
cert-sync --quiet "$DIR/ca.pem" >/dev/null
comm -13 <(echo "$before") <(find $MONOCERTS -type f | sort) >"$DIR/trusted"
dotnet build "$HERE/ApiServers/ApiServers.csproj" -c Release -o "$DIR/bin" -nologo -v q >/dev/null
nohup dotnet "$DIR/bin/ApiServers.dll" "$DIR/server.pem" "$DIR/server.key" https://127.0.0.1:443 >"$DIR/standin.log" 2>&1 &
echo $! >"$DIR/standin.pid"
for i in $(seq 1 100); do
  if (exec 3<>/dev/tcp/127.0.0.1/443) 2>/dev/null; then echo "API stand-in on https://127.0.0.1:443 for $HOSTS"; exit 0; fi
  sleep 0.2
done
echo "stand-in did not start; see $DIR/standin.log" >&2; exit 1
