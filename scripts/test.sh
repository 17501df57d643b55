#!/usr/bin/env bash
# Installs what is missing, builds everything and runs the tests under Xvfb.
set -euo pipefail
cd "$(dirname "$0")/.."

packages="mono-complete xvfb xauth libgdiplus x11-apps"
if ! dpkg -s $packages > /dev/null 2>&1; then
    apt-get update -qq
    DEBIAN_FRONTEND=noninteractive apt-get install -y -qq $packages > /dev/null
fi
(cd stubs/meeting-service && npm ci --no-audit --no-fund --loglevel=error)

dotnet build RendaTor.sln -nologo -v quiet
# The screen's width leaves a remainder column of 10 pixels beside the 12 tile columns.
xvfb-run -a -s "-screen 0 1030x770x24" dotnet test tests/RendaTor.Tests.csproj --no-build -nologo
