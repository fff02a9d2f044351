#!/usr/bin/env bash
# A stand-in for the product's installer, written for this project: lays, under DIR only, the
# registry keys that DemoUI reads (as Mono's registry tree, to be named by MONO_REGISTRY_PATH=DIR/registry)
# and the folder the stand-ins keep their state in. Running it again changes nothing.
#   install.sh [DIR [LIBDIR]]   DIR: default $DEMOUI_STUB_DIR, else $HOME/.demoui-stubs
#                               LIBDIR: the folder of LoadIMADll's stand-in, default DemoUI's output folder
set -euo pipefail
root="$(cd "$(dirname "$0")/.." && pwd)"
dir="${1:-${DEMOUI_STUB_DIR:-$HOME/.demoui-stubs}}"
lib="$(cd "${2:-$root/DemoUI/bin/Debug/net48}" && pwd)"
hklm="$dir/registry/LocalMachine/software"
mkdir -p "$dir/sections" "$hklm/zentetix/ima/currentversion" "$hklm/microsoft/windows/currentversion/run"
# HKLM\SOFTWARE\ZenteTix\IMA\CurrentVersion, value Path: the library's folder (DsApiWrapper.getIMAPath)
lib="${lib//&/&amp;}"; lib="${lib//</&lt;}"; lib="${lib//>/&gt;}"
printf '<values>\n<value name="Path"\ntype="string">%s</value>\n</values>\n' "$lib" \
    > "$hklm/zentetix/ima/currentversion/values.xml"
# HKLM\SOFTWARE\Microsoft\Windows\CurrentVersion\Run stays an empty key: ViewForm.getInformationFromReg
# opens it for writing and removes the program's start entry from it.
echo "installed under $dir (MONO_REGISTRY_PATH=$dir/registry)"
