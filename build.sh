#!/bin/sh
# Builds MelleRen and its stand-ins into out/, installing what is missing first (Debian, as root).
# "./build.sh test" then runs the tests under Xvfb.
set -e
cd "$(dirname "$0")"
missing=""
command -v mono >/dev/null || missing="$missing mono-devel"
command -v xvfb-run >/dev/null || missing="$missing xvfb xauth"
command -v gcc >/dev/null || missing="$missing gcc"
ldconfig -p | grep -q liblzo2.so.2 || missing="$missing liblzo2-2"
[ -e /usr/include/dlfcn.h ] || missing="$missing libc6-dev"
if [ -n "$missing" ]; then
  apt-get update
  DEBIAN_FRONTEND=noninteractive apt-get install -y $missing
fi
dotnet build tests/MelleRen.Tests.csproj -c Release
dotnet build stubs/LZO_MotPacker/LZO_MotPacker.csproj -c Release
dotnet build stubs/BoardStandIn/BoardStandIn.csproj -c Release
gcc -shared -fPIC -O2 -Wall -o out/modemlines.so stubs/modemlines.c -ldl
if [ "$1" = test ]; then
  runner="${NUGET_PACKAGES:-$HOME/.nuget/packages}/xunit.runner.console/2.9.3/tools/net48"
  cp "$runner"/* out/
  export HOME="$(mktemp -d)" MONO_IOMAP=all
  cd out
  # modemlines.so lets Mono open the board stand-in's pseudo-terminals as serial ports.
  xvfb-run -a env LD_PRELOAD="$PWD/modemlines.so" mono xunit.console.exe MelleRen.Tests.dll -noappdomain -parallel none
fi
