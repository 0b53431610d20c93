#!/usr/bin/env bash
# Installs what is missing (Debian packages; NuGet packages come with the build), builds every project and
# runs all the tests under Mono in Xvfb.
set -euo pipefail
cd "$(dirname "$0")"
missing=""
for package in mono-devel libmono-system-windows-forms4.0-cil xvfb xauth; do
    dpkg -s "$package" >/dev/null 2>&1 || missing="$missing $package"
done
if [ -n "$missing" ]; then
    apt-get update
    DEBIAN_FRONTEND=noninteractive apt-get install -y $missing
fi
dotnet build tests/Calibrate.Tests.csproj
mkdir -p /usr/share/PrimaCode/Calibrate
cd tests/bin/Debug/net48
MONO_IOMAP=all xvfb-run -a mono xunit.console.exe Calibrate.Tests.dll -noshadow
