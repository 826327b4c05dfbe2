#!/bin/sh
# Starts OpenSSH's sshd (Debian package openssh-server) in the foreground for the SFTP tests:
# bound to 127.0.0.1:$1, password login for the local user airtest (created here, password $2),
# or with the key pair written to $3.sshd/key (the private key) and key.pub; sftp and exec allowed;
# $3 is a folder that the user owns; the server's own files go to $3.sshd. Needs root.
set -e
PORT=$1; PASS=$2; DIR=$3
id airtest >/dev/null 2>&1 || useradd -m -s /bin/sh airtest
echo "airtest:$PASS" | chpasswd
mkdir -p /run/sshd "$DIR"
chown airtest "$DIR"
CONF=$DIR.sshd
rm -rf "$CONF"; mkdir "$CONF"
ssh-keygen -q -t ed25519 -N '' -f "$CONF/hostkey"
ssh-keygen -q -t ed25519 -N '' -f "$CONF/key"
cat > "$CONF/sshd_config" <<END
Port $PORT
ListenAddress 127.0.0.1
HostKey $CONF/hostkey
PidFile $CONF/sshd.pid
PasswordAuthentication yes
KbdInteractiveAuthentication no
UsePAM no
AllowUsers airtest
AuthorizedKeysFile $CONF/key.pub
StrictModes no
Subsystem sftp internal-sftp
END
exec /usr/sbin/sshd -D -e -f "$CONF/sshd_config"
