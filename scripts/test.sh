#!/usr/bin/env bash
# Builds the program and runs every test against the local servers; installs Mono and proftpd
# where missing. Run it as root from anywhere.
set -euo pipefail
cd "$(dirname "$0")/.."
if ! command -v mono >/dev/null || ! command -v cert-sync >/dev/null; then
    apt-get update -qq && DEBIAN_FRONTEND=noninteractive apt-get install -y -qq mono-devel ca-certificates-mono >/dev/null
fi
bash scripts/servers.sh
MONO_IOMAP=all dotnet test tests
