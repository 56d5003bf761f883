#!/bin/sh
# Builds the stand-in for the vendor's ADDP discovery COM server (addp_com.c) as libole32.so in
# the given folder, and copies the sample units.txt beside it (the library's default data file
# when ADDP_STUB_DATA is unset). Usage: stubs/addp/build.sh OUTDIR
set -eu
if [ $# -ne 1 ]; then
    echo "usage: $0 OUTDIR" >&2
    exit 2
fi
here=$(cd "$(dirname "$0")" && pwd)
mkdir -p "$1"
${CC:-gcc} -shared -fPIC -O2 -Wall -o "$1/libole32.so" "$here/addp_com.c"
cp "$here/units.txt" "$1/units.txt"
echo "built $1/libole32.so"
