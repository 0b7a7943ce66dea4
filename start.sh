#!/usr/bin/env bash
# Starts the app as the phone would: the PhoneHost stand-in reads commands (tap NAME, select N,
# back) from standard input, with the microphone stand-in reading MICROPHONE_INPUT (default
# goforward.raw) and the recognizer stand-in on 127.0.0.1, which stops when the app exits.
# SPEECH_API_URL, when set, is used instead of starting the recognizer. Build first: dotnet build
set -eu
root=$(cd "$(dirname "$0")" && pwd)
export ALSA_CONFIG_PATH=/usr/share/alsa/alsa.conf:$root/stubs/asound.conf
export ALSOFT_DRIVERS=null,alsa
# The microphone records at 44.1 kHz: the 16 kHz input (at most a minute of it) is resampled first.
# A second of silence follows it: once the file is read, the device runs dry and the app's buffer
# keeps what it held last, so that must be silence, not the input's end over and over.
recording=$(mktemp)
sox -V1 -t raw -r 16000 -e signed -b 16 -c 1 "${MICROPHONE_INPUT:-/usr/share/pocketsphinx/test/data/goforward.raw}" \
    -t raw -r 44100 "$recording" trim 0 60 pad 0 1
export MICROPHONE_INPUT=$recording
if [ -z "${SPEECH_API_URL:-}" ]; then
    port=$((20000 + RANDOM % 20000))
    dotnet "$root/stubs/SpeechApi/bin/Debug/net10.0/SpeechApi.dll" "$port" &
    trap "kill $!; rm -f $recording" EXIT
    until (exec 3<>"/dev/tcp/127.0.0.1/$port") 2>/dev/null; do sleep 0.1; done
    export SPEECH_API_URL=http://127.0.0.1:$port/speech-api/v1/recognize
else
    trap "rm -f $recording" EXIT
fi
dotnet "$root/stubs/PhoneHost/bin/Debug/net10.0/PhoneHost.dll"
