#!/bin/bash
# Builds the native stand-ins into stubs/lib (the folder for LD_LIBRARY_PATH).
set -e
here=$(cd "$(dirname "$0")" && pwd)
out=$here/lib
mkdir -p "$out"
# Windows mailslot calls: one library under both names the code imports.
gcc -shared -fPIC -O2 -Wall -o "$out/libkernel32.so" "$here/mailslot/mailslot.c"
cp "$out/libkernel32.so" "$out/libadvapi32.so"
