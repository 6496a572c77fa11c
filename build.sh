#!/usr/bin/env bash
# Builds the whole solution (with the native stand-in) and runs all tests under mono.
set -e
cd "$(dirname "$0")"
mkdir -p stubs/PandorasAutomation64/bin
gcc -shared -fPIC -O2 -o stubs/PandorasAutomation64/bin/libPandorasAutomation64.so stubs/PandorasAutomation64/PandorasAutomation64.c
dotnet build PBMenu.sln -nologo -v q
runner="${NUGET_PACKAGES:-$HOME/.nuget/packages}/xunit.runner.console/2.9.3/tools/net472/xunit.console.exe"
# Settings and logs of the test run go to a folder that is removed afterwards.
home=$(mktemp -d)
trap 'rm -rf "$home"' EXIT
XDG_DATA_HOME="$home" XDG_CONFIG_HOME="$home" MONO_IOMAP=all \
  xvfb-run -a mono "$runner" tests/bin/Debug/net48/PBMenu.Tests.dll -noshadow -parallel none "$@"
