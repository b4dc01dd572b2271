#!/usr/bin/env bash
# Stand-in for the host suite's installer, which is not in the repository: puts the stand-in
# program (stubs/HostProgram) into DIR under each name that VeltaTro starts, and writes the registry
# entries that the code reads into the Mono registry under $MONO_REGISTRY_PATH.
# Usage: MONO_REGISTRY_PATH=FOLDER stubs/install.sh DIR
set -e
here=$(cd "$(dirname "$0")" && pwd)
mkdir -p "$1"
dir=$(cd "$1" && pwd)
reg="${MONO_REGISTRY_PATH:?set MONO_REGISTRY_PATH to the registry folder}/LocalMachine/software"
exe="$here/HostProgram/bin/Debug/net48/HostProgram.exe"
[ -f "$exe" ] || dotnet build "$here/HostProgram" > /dev/null

bin="$dir/Digital Imaging/bin"
mkdir -p "$bin"
for name in hpqprntw hpqisiex hpqiscfg hpqthb08 panostitch; do
  cp "$exe" "$bin/$name.exe"
done

# key FOLDER NAME VALUE [NAME VALUE ...]: one registry key with its string values
key() {
  local folder="$reg/$1"; shift
  mkdir -p "$folder"
  { echo "<values>"
    while [ $# -gt 0 ]; do echo "  <value name=\"$1\" type=\"string\">$2</value>"; shift 2; done
    echo "</values>"; } > "$folder/values.xml"
}
key "mellador/digitalimaging" InstallFolder "$dir"
key "microsoft/windows/currentversion/app paths/hpqthb08.exe" "" "$bin/hpqthb08.exe"
key "mellador/digitalimaging/panorama stitching/xml_import" \
  XmlVersion "1.0" AppFolder "$bin" AppName "panostitch.exe"
