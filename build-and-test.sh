#!/bin/sh
# Builds every part, then runs the tests under Mono in a virtual X display, one at a time,
# since Mono's Windows Forms and GDI+ are not made for use from several threads.
set -e
cd "$(dirname "$0")"
dotnet build CodeGen.slnx
packages=$(dotnet nuget locals global-packages -l | sed 's/^global-packages: //')
MONO_IOMAP=all xvfb-run -a mono --debug "$packages/xunit.runner.console/2.9.3/tools/net48/xunit.console.exe" tests/bin/Debug/net48/CodeGen.Tests.dll -parallel none
