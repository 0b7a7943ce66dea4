#!/usr/bin/env bash
# Installs what a new machine lacks (Debian's sox, flac and pocketsphinx, the NuGet packages), builds,
# and runs the tests with the microphone stand-in and a fresh isolated storage.
set -eu
root=$(cd "$(dirname "$0")" && pwd)
packages="sox flac pocketsphinx pocketsphinx-en-us pocketsphinx-testdata"
if ! dpkg -s $packages >/dev/null 2>&1; then
    apt-get update -qq
    DEBIAN_FRONTEND=noninteractive apt-get install -y -qq $packages >/dev/null
fi
export ALSA_CONFIG_PATH=/usr/share/alsa/alsa.conf:$root/stubs/asound.conf
export ALSOFT_DRIVERS=null,alsa
export MICROPHONE_INPUT=/dev/null
XDG_DATA_HOME=$(mktemp -d)
export XDG_DATA_HOME
dotnet build "$root/HandsfreeSms.slnx" -v q -nologo
dotnet test "$root/HandsfreeSms.slnx" --no-build
