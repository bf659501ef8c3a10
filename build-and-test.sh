#!/usr/bin/env bash
# Builds every project of Enterprise.sln and runs all tests.
set -euo pipefail
cd "$(dirname "$0")"
export MONO_IOMAP=all
dotnet build Enterprise.sln -clp:ErrorsOnly
dotnet test tests/Enterprise.Tests/Enterprise.Tests.csproj --no-build
# The WinForms parts (001, 002) run under Mono, in a virtual X display.
runner="${NUGET_PACKAGES:-$HOME/.nuget/packages}/xunit.runner.console/2.9.3/tools/net48/xunit.console.exe"
xvfb-run -a mono "$runner" tests/WinForms.Tests/bin/Debug/net48/WinForms.Tests.dll
