#!/usr/bin/env bash
# Starts the backend stand-in in the background, then the app on the device stand-in in the foreground.
# A line typed as "backend <command>" goes to the backend: status <customerId> <Status> | revoke <token> | ping | drop;
# "wait <seconds>" holds back the lines after it (for scripted sessions through a pipe).
set -euo pipefail
root=$(cd "$(dirname "$0")/.." && pwd)
run="$root/.run"
mkdir -p "$run"
dotnet build "$root/stubs/Backend/Backend.csproj" -nologo -v q >/dev/null
dotnet build "$root/stubs/Device/Device.csproj" -nologo -v q >/dev/null

rm -f "$run/backend.in" "$run/backend.log"
mkfifo "$run/backend.in"
dotnet "$root/stubs/Backend/bin/Debug/net8.0/Backend.dll" "$run/backend-data" <"$run/backend.in" >"$run/backend.log" 2>&1 &
backend=$!
exec 3>"$run/backend.in"
trap 'kill $backend 2>/dev/null || true' EXIT
until grep -q '^Fingerprint:' "$run/backend.log"; do
    kill -0 $backend 2>/dev/null || { cat "$run/backend.log"; exit 1; }
    sleep 0.2
done
tail -n +1 -f --pid=$backend "$run/backend.log" | sed -u 's/^/backend | /' &
tail=$!

export ZENDAVIO_BROKER=127.0.0.1
export ZENDAVIO_BROKER_FINGERPRINT=$(sed -n 's/^Fingerprint: //p' "$run/backend.log")
export MAUI_APP_PACKAGE_DIR="$run/backend-data"
export MAUI_APP_DATA_DIR="${MAUI_APP_DATA_DIR:-$run/app-data}"
while IFS= read -r line; do
    case "$line" in
        backend\ *) echo "${line#backend }" >&3 ;;
        wait\ *) sleep "${line#wait }" ;;
        *) echo "$line" ;;
    esac
    [ "$line" = quit ] && break
done | dotnet "$root/stubs/Device/bin/Debug/net8.0/Device.dll"
