#!/usr/bin/env bash
# Starts ValtaVan with its stand-ins: the API stand-in in the background, then the phone host.
# Open http://127.0.0.1:5090/ in a browser; Ctrl+C stops both.
set -euo pipefail
cd "$(dirname "$0")/.."

dotnet build ValtaVan.sln
dotnet run --no-build --project stubs/ValtaVanApi &
api=$!
trap 'kill $api' EXIT
dotnet run --no-build --project stubs/PhoneHost
