#!/usr/bin/env bash
# Starts Azurite (the Azure Storage emulator: blobs 127.0.0.1:10000, queues :10001, tables :10002) in the background,
# installing it with npm under stubs/Office/node_modules the first time. Data: $AZURITE_LOCATION (default <tmp>/onyx-azurite).
set -euo pipefail
here="$(cd "$(dirname "${BASH_SOURCE[0]}")" && pwd)"
location="${AZURITE_LOCATION:-${TMPDIR:-/tmp}/onyx-azurite}"

port_open() { (exec 3<>"/dev/tcp/127.0.0.1/$1") 2>/dev/null; }

if port_open 10000 && port_open 10001; then
    echo "azurite: already answering on 127.0.0.1:10000/10001"
    exit 0
fi

if [ ! -x "$here/node_modules/.bin/azurite" ]; then
    echo "azurite: installing with npm into $here/node_modules" >&2
    npm install --prefix "$here" --no-save --no-package-lock --no-audit --no-fund azurite@3 >&2
fi

mkdir -p "$location"
nohup "$here/node_modules/.bin/azurite" --blobHost 127.0.0.1 --queueHost 127.0.0.1 --tableHost 127.0.0.1 \
    --location "$location" --skipApiVersionCheck --loose --disableTelemetry >"$location/azurite.log" 2>&1 </dev/null &
pid=$!

for _ in $(seq 1 150); do
    if port_open 10000 && port_open 10001; then
        echo "azurite: pid $pid, data in $location, log $location/azurite.log"
        exit 0
    fi
    if ! kill -0 "$pid" 2>/dev/null; then
        echo "azurite: exited early" >&2
        cat "$location/azurite.log" >&2
        exit 1
    fi
    sleep 0.2
done
echo "azurite: ports 10000/10001 did not answer within 30 s" >&2
exit 1
