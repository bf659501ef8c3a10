#!/usr/bin/env bash
# Builds every project of Enterprise.sln and runs all tests.
set -euo pipefail
cd "$(dirname "$0")"
export MONO_IOMAP=all
dotnet build Enterprise.sln -clp:ErrorsOnly
dotnet test tests/Enterprise.Tests/Enterprise.Tests.csproj --no-build
