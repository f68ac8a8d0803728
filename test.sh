#!/usr/bin/env bash
# Installs what is missing, builds every project and runs the tests under Mono and Xvfb.
set -euo pipefail
cd "$(dirname "$0")"

if ! command -v mono >/dev/null || ! command -v Xvfb >/dev/null; then
  apt-get update -qq
  DEBIAN_FRONTEND=noninteractive apt-get install -y -qq mono-complete xvfb
fi

dotnet build examples/GridComHost/GridComHost.csproj
dotnet build tests/NetComGrid.Tests/NetComGrid.Tests.csproj

if [ -z "${DISPLAY:-}" ]; then
  Xvfb :97 -screen 0 1024x768x24 &
  xvfb=$!
  trap 'kill $xvfb' EXIT
  export DISPLAY=:97
  sleep 2
fi

mono "${NUGET_PACKAGES:-$HOME/.nuget/packages}/xunit.runner.console/2.9.3/tools/net472/xunit.console.exe" \
  tests/NetComGrid.Tests/bin/Debug/net48/NetComGrid.Tests.dll -parallel none
