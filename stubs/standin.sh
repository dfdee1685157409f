#!/usr/bin/env bash
# Runs a program of this repository under Mono on the stand-in machine, laid out in a scratch
# folder (STANDIN, default .standin at the root): the registry seed, the WMI repository, a Program
# Files folder with ALU_Config.xml (plus a row for this machine's OS version) that the registry names
# as the updater's install folder, the updater's INI in the brand's data folder, and the server
# stand-in on loopback port SERVER_PORT (default 8642), started unless it runs. The program runs in
# the folder holding ALU_Config.xml, in the language STANDIN_LANG (a POSIX locale, default
# en_US.UTF-8).
# Usage: stubs/standin.sh PROGRAM.exe ARGS...   Requests received: $STANDIN/received
set -euo pipefail
here=$(cd "$(dirname "$0")" && pwd)
top=$(dirname "$here")
program=$(realpath "$1")
shift
machine=${STANDIN:-$top/.standin}
port=${SERVER_PORT:-8642}
mkdir -p "$machine"
machine=$(realpath "$machine")

reg() {
    mkdir -p "$machine/registry/LocalMachine/$1"
    echo "<values><value name=\"$2\" type=\"string\">$3</value></values>" > "$machine/registry/LocalMachine/$1/values.xml"
}
reg software/oem/metadata Brand Alririo
reg "software/alririo/alu siid" SIID SIID-000123
reg "software/microsoft/windows/currentversion/uninstall/{ee171732-beb4-4576-887d-cb62727f01ca}" DisplayVersion 1.02.3500

config="$machine/Program Files/Alririo/Alririo Updater"
mkdir -p "$config"
reg "software/alririo/live updater" InstalledPath "$config"
sed "s|</OSMapping_VistaHigher>|  <OS MajorMinor=\"$(uname -r | cut -d. -f1,2)\" Type=\"64\" SKU=\"48\">W10P64</OS>\n  </OSMapping_VistaHigher>|" \
    "$top/SolneRen/ALU_Config.xml" > "$config/ALU_Config.xml"

data="/usr/share/Alririo/Alririo Updater"
mkdir -p "$data"
[ -f "$data/_UpdaterService_CFG.ini" ] || echo ";ALU Service configuration file" > "$data/_UpdaterService_CFG.ini"

if ! (exec 3<>"/dev/tcp/127.0.0.1/$port") 2>/dev/null; then
    nohup python3 "$here/server.py" "$port" "$here/server-content" "$machine/received" > "$machine/server.log" 2>&1 &
    until grep -q port "$machine/server.log" 2>/dev/null; do sleep 0.1; done
fi

cd "$config"
env -u LC_ALL -u LC_MESSAGES MONO_IOMAP=all MONO_REGISTRY_PATH="$machine/registry" WMI_REPOSITORY="$here/wmi-repository.xml" \
    "ProgramFiles(x86)=$machine/Program Files" "ProgramFiles=$machine/Program Files" \
    LANG="${STANDIN_LANG:-en_US.UTF-8}" http_proxy="http://127.0.0.1:$port" mono "$program" "$@"
