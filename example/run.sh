#!/usr/bin/env bash
# The start (after `dotnet build`): serves the cost data from the stand-in in stubs/CostApi on a
# loopback port, runs the example against it under Xvfb, then stops the service.
# Usage: example/run.sh [DATA_FILE]   (default: stubs/CostApi/data.json)
set -euo pipefail
cd "$(dirname "$0")/.."
port=5077
data=$(realpath "${1:-stubs/CostApi/data.json}")
mono stubs/CostApi/bin/Debug/net48/CostApi.exe "http://127.0.0.1:$port" "$data" &
service=$!
trap 'kill $service' EXIT
for _ in $(seq 50); do (echo >"/dev/tcp/127.0.0.1/$port") 2>/dev/null && break; sleep 0.2; done
mkdir -p "$HOME/Downloads"
KPI_API_URL="http://127.0.0.1:$port" xvfb-run -a mono example/bin/Debug/net48/Example.exe
