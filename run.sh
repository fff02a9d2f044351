#!/usr/bin/env bash
# bash run.sh test   builds DemoUI.exe, ExpressNotify.exe, the stand-ins in stubs/ and the tests, then runs the tests
# bash run.sh start  builds, lays the install step, starts the discovery stand-in and DemoUI.exe under Mono
set -euo pipefail
root="$(cd "$(dirname "$0")" && pwd)"
bin="$root/DemoUI/bin/Debug/net48"
export DEMOUI_STUB_DIR="${DEMOUI_STUB_DIR:-$HOME/.demoui-stubs}"
export MONO_REGISTRY_PATH="$DEMOUI_STUB_DIR/registry"

display() {   # a display for the windows: the one given, else a private Xvfb
    if [ -z "${DISPLAY:-}" ]; then
        export DISPLAY=":${XVFB_DISPLAY:-91}"
        Xvfb "$DISPLAY" -screen 0 1024x768x24 >/dev/null 2>&1 &
        trap 'kill $! 2>/dev/null || true' EXIT
        sleep 1
    fi
}

case "${1:-}" in
    test)
        display
        dotnet test "$root/tests/DemoUI.Tests/DemoUI.Tests.csproj"
        ;;
    start)
        dotnet build "$root/ExpressNotify/ExpressNotify.csproj"
        bash "$root/stubs/install.sh" "$DEMOUI_STUB_DIR" "$bin"
        display
        "$bin/appliance" &
        appliance=$!
        mono "$bin/DemoUI.exe" || true
        kill "$appliance" 2>/dev/null || true
        ;;
    *)
        echo "usage: bash run.sh test|start" >&2
        exit 2
        ;;
esac
