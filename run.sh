#!/usr/bin/env bash
# Builds the program, its tests and the native stand-ins of stubs/ (each put beside the exe and
# beside the test assembly), then runs the tests or starts the program.
#   ./run.sh test    build everything and run the tests
#   ./run.sh start   build and start the program on the card folder HECG_SDCARD
set -euo pipefail
cd "$(dirname "$0")"
export MONO_IOMAP=all
APP=src/bin/Release
TESTS=tests/ZentaRel.Tests/bin/Release
PACKAGES="${NUGET_PACKAGES:-$HOME/.nuget/packages}"

build() {
    dotnet build tests/ZentaRel.Tests/ZentaRel.Tests.csproj -c Release -nologo -v q -clp:NoSummary
    for dir in "$APP" "$TESTS"; do
        gcc -shared -fPIC -O2 -o "$dir/libdevice.wtq.so" stubs/device.c
        gcc -shared -fPIC -O2 -o "$dir/libECGRawx86.so" stubs/ecgraw.c
    done
}

case "${1:-}" in
    test)
        build
        xvfb-run -a mono "$PACKAGES/xunit.runner.console/2.9.3/tools/net472/xunit.console.exe" \
            "$TESTS/ZentaRel.Tests.dll" -noshadow
        ;;
    start)
        build
        export HECG_SDCARD="${HECG_SDCARD:-$HOME/.zentarel-sdcard}"
        mkdir -p "$HECG_SDCARD"
        if [ -n "${DISPLAY:-}" ]; then mono "$APP/ZentaRel.exe"; else xvfb-run -a mono "$APP/ZentaRel.exe"; fi
        ;;
    *)
        echo "usage: $0 test|start" >&2
        exit 2
        ;;
esac
