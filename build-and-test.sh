#!/usr/bin/env bash
# Builds the whole product and runs every test: the net10.0 tests with dotnet, the net48 (server) tests under Mono.
set -euo pipefail
cd "$(dirname "$0")"
dotnet build Lantedor.slnx
dotnet test tests/Lantedor.Tests/Lantedor.Tests.csproj --no-build
if grep -q Lantedor.Server.Tests Lantedor.slnx; then
  mono "$(find ~/.nuget/packages/xunit.runner.console/2.9.3/tools/net48 -name xunit.console.exe | head -1)" \
    tests/Lantedor.Server.Tests/bin/Debug/net48/Lantedor.Server.Tests.dll
fi
