#!/bin/sh
# Builds the simulated XDS4 instrument (stand-in for the instrument DLLs, see xds4_instrument.c)
# with gcc: libxds4instrument.so in the folder given (default: bin/ beside this script).
set -e
here="$(cd "$(dirname "$0")" && pwd)"
out="${1:-$here/bin}"
mkdir -p "$out"
gcc -shared -fPIC -O2 -Wall -Wextra -Wno-format-truncation -fvisibility=hidden -o "$out/libxds4instrument.so" "$here/xds4_instrument.c" -lpthread
