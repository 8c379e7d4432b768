#!/usr/bin/env bash
# Builds the whole solution and runs every test: the services' tests with dotnet test, and the
# WinForms program's tests under Mono in a virtual X display.
set -euo pipefail
cd "$(dirname "$0")/.."
dotnet build SoundBoard.sln
dotnet test tests/SoundBoard.Services.Tests --no-build
packages=$(dotnet nuget locals global-packages --list | sed 's/^global-packages: //')
xvfb-run -a mono "$packages/xunit.runner.console/2.9.3/tools/net48/xunit.console.exe" \
  tests/Soundboard.WinForms.Tests/bin/Debug/net48/Soundboard.WinForms.Tests.dll -parallel none
