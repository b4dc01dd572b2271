#!/usr/bin/env bash
# Starts the example as the host would: builds if needed, installs the stand-ins (stubs/) into a
# folder of its own, .run/, with its own registry, and runs the example from there.
# Usage: example/start.sh JOB ARGS... [JOB ARGS...]   (file arguments relative to where you are)
set -e
top=$(cd "$(dirname "$0")/.." && pwd)
exe="$top/example/bin/Debug/net48/Example.exe"
[ -f "$exe" ] || dotnet build "$top/example" > /dev/null
run="$top/.run"
export MONO_IOMAP=all MONO_REGISTRY_PATH="$run/registry"
"$top/stubs/install.sh" "$run"
mkdir -p "$run/photos/set1" "$run/photos/set2"
for photo in set1/IMG_0001.JPG set1/IMG_0002.JPG set2/IMG_0003.JPG set2/IMG_0004.JPG; do
  touch -a "$run/photos/$photo"
done
args=()
for a in "$@"; do [ -e "$a" ] && a=$(realpath "$a"); args+=("$a"); done
cd "$run"
exec mono "$exe" "${args[@]}"
