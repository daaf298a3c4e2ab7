#!/usr/bin/env bash
# Builds the whole product and runs every test: the net10.0 tests with dotnet, the net48 (server) tests under Mono
# one collection at a time (two servers starting their web admin sites at once in one Mono process can fail).
set -euo pipefail
cd "$(dirname "$0")"
log=$(mktemp)
dotnet build Lantedor.slnx
dotnet test tests/Lantedor.Tests/Lantedor.Tests.csproj --no-build --blame-hang-timeout 5m | tee "$log"
if grep -q Lantedor.Server.Tests Lantedor.slnx; then
  mono "$(find ~/.nuget/packages/xunit.runner.console/2.9.3/tools/net48 -name xunit.console.exe | head -1)" \
    tests/Lantedor.Server.Tests/bin/Debug/net48/Lantedor.Server.Tests.dll -parallel none | tee -a "$log"
fi
# One closing line for both runners.
awk '/^(Passed|Failed)! / { gsub(",", ""); for (i = 1; i < NF; i++) { if ($i == "Passed:") p += $(i+1); if ($i == "Failed:") f += $(i+1) } }
     /Total: [0-9]+, Errors: / { gsub(",", ""); for (i = 1; i < NF; i++) { if ($i == "Total:") t = $(i+1); if ($i == "Errors:" || $i == "Failed:") e += $(i+1); if ($i == "Skipped:") k = $(i+1) }
                                 p += t - e - k; f += e }
     END { print p + 0 " passed, " f + 0 " failed" }' "$log"
