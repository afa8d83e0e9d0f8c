#!/usr/bin/env bash
# Builds everything and runs every test. Needs: dotnet, mono, xvfb-run (see README).
set -euo pipefail
cd "$(dirname "$0")"
dotnet build 001_CyteVik/Example/Example.csproj -nologo -v q
dotnet build 001_CyteVik/CyteVik.Tests/CyteVik.Tests.csproj -nologo -v q
dotnet build 002_part/src/ZenbeDex.csproj -nologo -v q
runner="$HOME/.nuget/packages/xunit.runner.console/2.9.3/tools/net48/xunit.console.exe"
xvfb-run -a mono "$runner" 001_CyteVik/CyteVik.Tests/bin/Debug/net48/CyteVik.Tests.dll -noshadow
