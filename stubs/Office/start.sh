#!/usr/bin/env bash
# Starts Azurite if it is not running, then the office stand-in (stubs/Office) in the background, waits until its
# HTTP port answers and prints the PIDs. Settings: ONYX_OFFICE_URL (default http://127.0.0.1:5080),
# AZURE_STORAGE_CONNECTION_STRING (default UseDevelopmentStorage=true), ONYX_OFFICE_DATA (default stubs/Office/data),
# ONYX_OFFICE_LOG (default <tmp>/onyx-office.log), AZURITE_LOCATION (see start-azurite.sh).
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
