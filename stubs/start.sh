#!/usr/bin/env bash
# Starts the bot on this machine: MariaDB (database "aldeno", user aldeno/aldeno, schema applied once)
# and the stand-ins of stubs/ (Telegram Bot API on 8081, RTTF site on 8082, SMTP on 2525, FCM on
# 9091), then the bot in the foreground with src/appsettings.json. Ctrl-C stops it all. Logs of the
# stand-ins: /tmp/aldeno-*.log.
set -euo pipefail
cd "$(dirname "$0")/.."

if ! mariadb -e 'SELECT 1' >/dev/null 2>&1; then
    command -v mariadbd >/dev/null || { apt-get update && apt-get install -y mariadb-server; }
    (mysqld_safe >/dev/null 2>&1 &)
    for _ in $(seq 30); do mariadb -e 'SELECT 1' >/dev/null 2>&1 && break; sleep 1; done
fi
mariadb -e "CREATE DATABASE IF NOT EXISTS aldeno;
    CREATE USER IF NOT EXISTS 'aldeno'@'localhost' IDENTIFIED BY 'aldeno';
    CREATE USER IF NOT EXISTS 'aldeno'@'127.0.0.1' IDENTIFIED BY 'aldeno';
    GRANT ALL ON \`aldeno%\`.* TO 'aldeno'@'localhost';
    GRANT ALL ON \`aldeno%\`.* TO 'aldeno'@'127.0.0.1';"
if [ "$(mariadb -N -e "SELECT COUNT(*) FROM information_schema.tables WHERE table_schema = 'aldeno'")" = 0 ]; then
    mariadb --default-character-set=utf8mb4 aldeno < src/DataProviders/Schema/schema.sql
fi

[ -f src/firebase-adminsdk-credentials.json ] ||
    bash stubs/Fcm/make-credentials.sh src/firebase-adminsdk-credentials.json http://127.0.0.1:9091

for project in stubs/TelegramBotApi stubs/Rttf stubs/Smtp stubs/Fcm src; do
    dotnet build "$project" -v q -nologo >/tmp/aldeno-build.log || { cat /tmp/aldeno-build.log; exit 1; }
done
bin=bin/Debug/net10.0
trap 'kill $(jobs -p) 2>/dev/null' EXIT
dotnet stubs/TelegramBotApi/$bin/TelegramBotApi.dll >/tmp/aldeno-telegram.log 2>&1 &
dotnet stubs/Rttf/$bin/RttfStandIn.dll --urls http://127.0.0.1:8082 >/tmp/aldeno-rttf.log 2>&1 &
dotnet stubs/Smtp/$bin/SmtpStandIn.dll 2525 /tmp/aldeno-mail >/tmp/aldeno-smtp.log 2>&1 &
dotnet stubs/Fcm/$bin/FcmStandIn.dll 9091 >/tmp/aldeno-fcm.log 2>&1 &

# The content root is src/, where appsettings.json is.
cd src
ASPNETCORE_ENVIRONMENT=Development dotnet $bin/ALDENO.dll
