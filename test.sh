#!/usr/bin/env bash
# Builds everything into out/ and runs all tests (installs Debian's mono-complete, xvfb, xauth and xdotool when one is missing).
set -euo pipefail
cd "$(dirname "$0")"
if ! command -v mono >/dev/null || ! command -v xvfb-run >/dev/null || ! command -v xdotool >/dev/null; then
    apt-get update
    DEBIAN_FRONTEND=noninteractive apt-get install -y mono-complete xvfb xauth xdotool
fi
dotnet build InstallManager.slnx -nologo -v q
cd out
# the registry (Microsoft.Win32.Registry under Mono) goes to a folder of this run
MONO_REGISTRY_PATH="$(mktemp -d)" xvfb-run -a mono Tests.exe && status=0 || status=$?
# the marshaller processes the tests started (Mono names them "mono")
pkill -f jalrevioServiceMarshaller.exe || true
exit $status
