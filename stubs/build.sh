#!/usr/bin/env bash
# Builds the native stand-ins of this folder into the folder given ($1): every lib*.c becomes
# lib*.so, every other .c a program; machine.txt is copied beside them.
set -euo pipefail
here="$(cd "$(dirname "$0")" && pwd)"
out="${1:?output folder}"
mkdir -p "$out"
for c in "$here"/*.c; do
    [ -e "$c" ] || continue
    name="$(basename "$c" .c)"
    case "$name" in
        lib*) gcc -shared -fPIC -O2 -Wall -o "$out/$name.so" "$c" -ldl -lpthread ;;
        *)    gcc -O2 -Wall -o "$out/$name" "$c" -ldl ;;
    esac
done
cp "$here/machine.txt" "$out/machine.txt"
