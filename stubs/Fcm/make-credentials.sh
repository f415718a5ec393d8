#!/usr/bin/env bash
# Writes a service-account credentials file for the FCM stand-in (not a Google account): a fresh RSA key,
# token_uri at the stand-in. Usage: make-credentials.sh <output file> [stand-in endpoint]
set -euo pipefail
out=${1:?usage: make-credentials.sh <output file> [endpoint]}
endpoint=${2:-http://127.0.0.1:9091}
key=$(openssl genrsa 2048 2>/dev/null | awk '{printf "%s\\n", $0}')
cat > "$out" <<JSON
{
  "type": "service_account",
  "project_id": "aldeno-local",
  "private_key_id": "local",
  "private_key": "$key",
  "client_email": "firebase-adminsdk@aldeno-local.iam.gserviceaccount.com",
  "client_id": "0",
  "token_uri": "$endpoint/token"
}
JSON
