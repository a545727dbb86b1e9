#!/bin/bash
# Builds the native stand-ins into stubs/lib (the folder for LD_LIBRARY_PATH).
set -e
here=$(cd "$(dirname "$0")" && pwd)
out=$here/lib
mkdir -p "$out"
# Windows mailslot calls: one library under both names the code imports.
gcc -shared -fPIC -O2 -Wall -o "$out/libkernel32.so" "$here/mailslot/mailslot.c"
cp "$out/libkernel32.so" "$out/libadvapi32.so"
# Scanner SDKs: wchar_t of 4 bytes for 002's interops, of 2 bytes for 001's (its dllmap names libbiobase16.so).
gcc -shared -fPIC -O2 -Wall -pthread -o "$out/liblscanessentialsbiobase.so" "$here/scanner/scanner.c"
cp "$out/liblscanessentialsbiobase.so" "$out/libbba_iscan.so"
gcc -shared -fPIC -O2 -Wall -pthread -fshort-wchar -o "$out/libbiobase16.so" "$here/scanner/scanner.c"
