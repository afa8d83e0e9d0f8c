#!/usr/bin/env bash
# Builds everything and runs every test. Needs: dotnet, gcc, node and npm, mono, xvfb-run (see README).
set -euo pipefail
cd "$(dirname "$0")"
# the gtrms stand-in: one source, three names (copied beside the program's exe and the test assembly by the build)
mkdir -p stubs/gtrms/bin
gcc -O2 -Wall -o stubs/gtrms/bin/gtrms_Interaction.exe stubs/gtrms/gtrms.c
cp stubs/gtrms/bin/gtrms_Interaction.exe stubs/gtrms/bin/gtrms_python.exe
cp stubs/gtrms/bin/gtrms_Interaction.exe stubs/gtrms/bin/gtrms_ota
# Blockly for the programming-mode page, from npm (node_modules is never committed)
npm ci --prefix ZenbeDex/src/GoogleBlockly --no-audit --no-fund
dotnet build CyteVik/Example/Example.csproj -nologo -v q
dotnet build CyteVik/CyteVik.Tests/CyteVik.Tests.csproj -nologo -v q
dotnet build ZenbeDex/src/ZenbeDex.csproj -nologo -v q
dotnet build ZenbeDex/ZenbeDex.Tests/ZenbeDex.Tests.csproj -nologo -v q
# the runner is copied beside each test assembly and runs it in its own default app domain, so that
# AppDomain.CurrentDomain.BaseDirectory is the test folder with its trailing separator, as for the program
runner="$HOME/.nuget/packages/xunit.runner.console/2.9.3/tools/net48"
for tests in CyteVik/CyteVik.Tests/bin/Debug/net48/CyteVik.Tests.dll ZenbeDex/ZenbeDex.Tests/bin/Debug/net48/ZenbeDex.Tests.dll; do
  cp "$runner"/* "$(dirname "$tests")/"
  xvfb-run -a mono "$(dirname "$tests")/xunit.console.exe" "$tests" -noshadow -noappdomain
done
node --test ZenbeDex/src/GoogleBlockly/tests/
