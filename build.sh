#!/bin/sh
# Builds everything into out/: the stand-ins for Windows' libraries, the lordator.exe stand-in,
# uninstall.exe and setup.exe with its image.
set -e
cd "$(dirname "$0")"
mkdir -p out
for lib in ole32 user32 kernel32 advapi32; do
    gcc -shared -fPIC -O2 -Wall -o "out/lib$lib.so" "stubs/native/$lib.c"
done
dotnet build setup/setup.csproj -nologo -v:q
