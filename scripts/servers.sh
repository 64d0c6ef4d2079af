#!/usr/bin/env bash
# Starts Debian's proftpd on 127.0.0.1 for trying and testing the client, all from one config:
#   2121  plain FTP and explicit TLS (FTPES); anonymous logon too
#   2990  implicit FTPS
#   2222  SFTP, with password or key logon
# User alice, password secret, home $BASE/home/alice; her SFTP key is $BASE/keys/id_rsa.
# It installs proftpd when missing, makes the certificate and keys once, trusts the certificate
# for Mono, and stops its own earlier server first. Run it as root.
set -euo pipefail
BASE=${ZENNELIX_SERVERS:-/tmp/zennelix-servers}

if ! command -v proftpd >/dev/null || [ ! -e /usr/lib/proftpd/mod_sftp.so ]; then
    apt-get update -qq && DEBIAN_FRONTEND=noninteractive apt-get install -y -qq proftpd-core proftpd-mod-crypto >/dev/null
fi

[ -f "$BASE/run/proftpd.pid" ] && kill "$(cat "$BASE/run/proftpd.pid")" 2>/dev/null && sleep 1 || true
mkdir -p "$BASE"/{run,keys,authkeys,home/alice,anon}
chmod 755 "$BASE"
cd "$BASE"

if [ ! -f keys/server.crt ]; then
    openssl req -x509 -newkey rsa:2048 -nodes -days 3650 -subj /CN=localhost \
        -addext "subjectAltName=DNS:localhost,IP:127.0.0.1" \
        -keyout keys/server.key -out keys/server.crt 2>/dev/null
    ssh-keygen -q -m PEM -t rsa -b 2048 -N "" -f keys/host_rsa
    ssh-keygen -q -m PEM -t rsa -b 2048 -N "" -f keys/id_rsa
fi
ssh-keygen -e -f keys/id_rsa.pub > authkeys/alice
if ! cmp -s keys/server.crt /usr/local/share/ca-certificates/zennelix-servers.crt; then
    cp keys/server.crt /usr/local/share/ca-certificates/zennelix-servers.crt
    update-ca-certificates >/dev/null 2>&1
    command -v cert-sync >/dev/null && cert-sync /etc/ssl/certs/ca-certificates.crt >/dev/null 2>&1 || true
fi

echo "alice:$(openssl passwd -6 secret):65534:65534::$BASE/home/alice:/bin/false" > run/passwd
echo "ftp:*:65534:65534::$BASE/anon:/bin/false" >> run/passwd
echo "nogroup:x:65534:" > run/group
chmod 600 run/passwd run/group
chown -R 65534:65534 home anon

AUTH="AuthOrder mod_auth_file.c
AuthUserFile $BASE/run/passwd
AuthGroupFile $BASE/run/group
RequireValidShell off
DefaultRoot ~
AllowOverwrite on
AllowStoreRestart on"
TLS="TLSRSACertificateFile $BASE/keys/server.crt
TLSRSACertificateKeyFile $BASE/keys/server.key
TLSProtocol TLSv1.2 TLSv1.3
TLSRequired off"

cat > run/proftpd.conf <<CONF
ModulePath /usr/lib/proftpd
LoadModule mod_tls.c
LoadModule mod_sftp.c
ServerName "zennelix test servers"
DefaultAddress 127.0.0.1
SocketBindTight on
UseIPv6 off
Port 2121
PidFile $BASE/run/proftpd.pid
ScoreboardFile $BASE/run/proftpd.scoreboard
SystemLog $BASE/run/proftpd.log
ExtendedLog $BASE/run/auth.log AUTH
WtmpLog off
MaxInstances 100
$AUTH
TLSEngine on
$TLS
TLSOptions NoSessionReuseRequired
<Anonymous $BASE/anon>
  User ftp
  Group nogroup
  UserAlias anonymous ftp
  RequireValidShell off
</Anonymous>
<VirtualHost 127.0.0.1>
  Port 2990
  $AUTH
  TLSEngine on
  $TLS
  TLSOptions NoSessionReuseRequired UseImplicitSSL
</VirtualHost>
<VirtualHost 127.0.0.1>
  Port 2222
  $AUTH
  SFTPEngine on
  SFTPHostKey $BASE/keys/host_rsa
  SFTPAuthorizedUserKeys file:$BASE/authkeys/%u
</VirtualHost>
CONF

proftpd -c "$BASE/run/proftpd.conf"
for i in $(seq 50); do
    (exec 3<>/dev/tcp/127.0.0.1/2222) 2>/dev/null && break
    sleep 0.2
done
echo "proftpd on 127.0.0.1: FTP/FTPES 2121, implicit FTPS 2990, SFTP 2222; user alice, password secret"
