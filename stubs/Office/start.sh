#!/usr/bin/env bash
# Starts Azurite if it is not running, then the office stand-in (stubs/Office) in the background, waits until its
# HTTP port answers and prints the PIDs. Settings: ONYX_OFFICE_URL (default http://127.0.0.1:5080),
# AZURE_STORAGE_CONNECTION_STRING (default UseDevelopmentStorage=true), ONYX_OFFICE_DATA (default stubs/Office/data),
# ONYX_OFFICE_LOG (default <tmp>/onyx-office.log), AZURITE_LOCATION (see start-azurite.sh), ONYX_TLS_DIR (default
# <tmp>/onyx-tls), ONYX_SMTP_PORT (default 2525), ONYX_TWILIO_PORT (default 2543).
set -euo pipefail
here="$(cd "$(dirname "${BASH_SOURCE[0]}")" && pwd)"
url="${ONYX_OFFICE_URL:-http://127.0.0.1:5080}"
log="${ONYX_OFFICE_LOG:-${TMPDIR:-/tmp}/onyx-office.log}"

hostport="${url#*://}"
hostport="${hostport%%/*}"
host="${hostport%%:*}"
port="${hostport##*:}"
[ "$port" = "$hostport" ] && port=80

port_open() { (exec 3<>"/dev/tcp/$1/$2") 2>/dev/null; }

if [ -z "${AZURE_STORAGE_CONNECTION_STRING:-}" ] || [ "$AZURE_STORAGE_CONNECTION_STRING" = "UseDevelopmentStorage=true" ]; then
    "$here/start-azurite.sh"
fi

# The certificate of the SMTP sink and the Twilio stand-in (127.0.0.1, localhost, api.twilio.com), signed by a local
# CA made here; ca-bundle.pem (the system's CAs and this one) is what SSL_CERT_FILE names for the app (README).
tls="${ONYX_TLS_DIR:-${TMPDIR:-/tmp}/onyx-tls}"
if [ ! -f "$tls/server.pem" ]; then
    mkdir -p "$tls"
    openssl req -x509 -newkey rsa:2048 -nodes -days 365 -subj "/CN=Onyx office stand-in CA" \
        -keyout "$tls/ca.key" -out "$tls/ca.pem" 2>/dev/null
    openssl req -newkey rsa:2048 -nodes -subj "/CN=localhost" -keyout "$tls/server.key" -out "$tls/server.csr" 2>/dev/null
    printf 'subjectAltName=IP:127.0.0.1,DNS:localhost,DNS:api.twilio.com\nextendedKeyUsage=serverAuth\n' >"$tls/server.ext"
    openssl x509 -req -days 365 -in "$tls/server.csr" -CA "$tls/ca.pem" -CAkey "$tls/ca.key" -CAcreateserial \
        -extfile "$tls/server.ext" -out "$tls/server.pem" 2>/dev/null
    cat /etc/ssl/certs/ca-certificates.crt "$tls/ca.pem" >"$tls/ca-bundle.pem" 2>/dev/null || cp "$tls/ca.pem" "$tls/ca-bundle.pem"
fi
export ONYX_TLS_DIR="$tls"

if port_open "$host" "$port"; then
    echo "office: already answering on $url"
    exit 0
fi

if ! build="$(dotnet build "$here/Office.csproj" -nologo -v q 2>&1)"; then
    echo "$build" >&2
    exit 1
fi
dll="$(dotnet msbuild "$here/Office.csproj" -nologo -getProperty:TargetPath)"

ONYX_OFFICE_URL="$url" ONYX_OFFICE_DATA="${ONYX_OFFICE_DATA:-$here/data}" \
    nohup dotnet "$dll" >"$log" 2>&1 </dev/null &
pid=$!

for _ in $(seq 1 150); do
    if port_open "$host" "$port"; then
        echo "office: pid $pid, $url, log $log"
        exit 0
    fi
    if ! kill -0 "$pid" 2>/dev/null; then
        echo "office: exited early" >&2
        cat "$log" >&2
        exit 1
    fi
    sleep 0.2
done
echo "office: $url did not answer within 30 s" >&2
exit 1
