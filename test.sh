#!/usr/bin/env bash
# Builds everything and runs all tests, with what they need started here and stopped after: the SQL
# Server stand-in on a fresh database from db/schema.sql, a POP3 server (dovecot), an SMTP server
# (aiosmtpd) and Xvfb. Ports: SQL 14330, POP3 11110, SMTP 12525 (tests/NorteVex.Tests/App.config).
set -eu
cd "$(dirname "$0")"
root=$PWD
dotnet build tests/NorteVex.Tests/NorteVex.Tests.csproj -nologo -v q
dotnet build stubs/SqlServer/SqlServer.csproj -nologo -v q
work=$(mktemp -d)
chmod 755 "$work"
trap 'kill $(jobs -p) 2>/dev/null; dovecot -c "$work/dovecot.conf" stop 2>/dev/null; rm -rf "$work"' EXIT
dotnet stubs/SqlServer/bin/Debug/net10.0/SqlServer.dll "$work/test.db" --port 14330 db/schema.sql &
/usr/bin/python3 -m aiosmtpd -n -l 127.0.0.1:12525 -c aiosmtpd.handlers.Mailbox "$work/sent" &
mkdir -p "$work/mail/nv/new" "$work/mail/nv/cur" "$work/mail/nv/tmp"
chown -R dovenull:dovenull "$work/mail"
cat > "$work/dovecot.conf" <<CONF
protocols = pop3
listen = 127.0.0.1
base_dir = $work/dovecot
state_dir = $work/dovecot-state
log_path = $work/dovecot.log
ssl = no
disable_plaintext_auth = no
first_valid_uid = 1
default_login_user = dovenull
default_internal_user = dovenull
mail_location = maildir:$work/mail/%u
passdb {
  driver = static
  args = password=secret
}
userdb {
  driver = static
  args = uid=dovenull gid=dovenull home=$work/mail/%u
}
service pop3-login {
  inet_listener pop3 {
    port = 11110
  }
}
CONF
dovecot -c "$work/dovecot.conf"
for port in 14330 11110 12525; do
  for i in $(seq 100); do (exec 3<>/dev/tcp/127.0.0.1/$port) 2>/dev/null && break; sleep 0.2; done
done
cd "$work"
MONO_IOMAP=all NV_MAIL="$work/mail/nv" NV_SENT="$work/sent" xvfb-run -a mono \
  "${NUGET_PACKAGES:-$HOME/.nuget/packages}/xunit.runner.console/2.9.3/tools/net48/xunit.console.exe" \
  "$root/tests/NorteVex.Tests/bin/Debug/net48/NorteVex.Tests.dll" -noshadow | tee "$work/xunit.log"
status=${PIPESTATUS[0]}
awk '/Total: [0-9]+/ { sub(/.*Total: /, ""); split($0, n, /[:,] */); print "tests: " n[1] - n[3] - n[5] - n[7] " passed, " n[3] + n[5] " failed, " n[7] " skipped" }' "$work/xunit.log"
exit "$status"
