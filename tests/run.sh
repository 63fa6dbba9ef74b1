#!/usr/bin/env bash
# The README's test command: builds every project, lays the test network with its stand-in robots
# (stubs/network.sh), and runs the tests inside the "pc" namespace under Xvfb. Run as root.
set -eu -o pipefail
cd "$(dirname "$0")/.."
dotnet build PalroSelector.slnx
bash stubs/network.sh
runner=$(dotnet nuget locals global-packages --list | sed 's/^[^:]*: *//')/xunit.runner.console/2.9.3/tools/net48/xunit.console.exe
ip netns exec pc xvfb-run -a mono "$runner" tests/PalroSelector.Tests/bin/Debug/net48/PalroSelector.Tests.dll -noappdomain "$@"
