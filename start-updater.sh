#!/usr/bin/env bash
# Starts the Updater under Mono on the current DISPLAY against the stand-in API server, from a run
# folder holding the host stand-ins. Arguments pass through to the Updater, for example
# "forceupdate sidekickversion:1.0.0.0". RELEASES names the server's releases folder.
set -euo pipefail
root=$(cd "$(dirname "$0")" && pwd)
sidekick_bin="$root/src/CyteNia.Tools.Sidekick/bin/Debug/net10.0-windows"
# The self-contained Updater.exe that the Sidekick's build puts beside it, taken alone as its update check does.
updater="$sidekick_bin/Updater.exe"
server="$root/stubs/ApiServer/bin/Debug/net10.0"
sidekick="$sidekick_bin/Cytenia Sidekick.dll"

if [ ! -f "$updater" ] || [ ! -f "$server/ApiServer.dll" ] || [ ! -f "$sidekick" ]; then
    dotnet build "$root/CyteNia.sln" >&2
fi

run=$(mktemp -d)
cp "$updater" "$run/"
cp -r "$root/stubs/host/." "$run/"
ln -s "$run/edicloud" "$run/edicloud:"
# The Sidekick's own assembly stands for the installed "Cytenia Sidekick.exe" beside the Updater, whose
# file version the Updater reads when no sidekickversion: argument is given.
cp "$sidekick" "$run/Cytenia Sidekick.exe"
releases=${RELEASES:-$root/stubs/ApiServer/releases}
mkdir -p "$releases"

dotnet "$server/ApiServer.dll" --contentRoot "$server" --Releases "$releases" &
server_pid=$!
trap 'kill $server_pid 2>/dev/null; rm -rf "$run"' EXIT
for _ in $(seq 100); do
    (exec 3<>/dev/tcp/localhost/5187) 2>/dev/null && break
    sleep 0.1
done

cd "$run"
MONO_IOMAP=all mono Updater.exe "$@"
