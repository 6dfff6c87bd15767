#!/bin/sh
# Starts the example: lays out the app folder where it is new (settings\options.ini from settings/,
# tmpData, and c:\Windows\Fonts, which Mono reads under tmpData/console, holding Debian's DejaVu
# fonts), then runs the jobs under xvfb-run, so that InfoBox dialogs have a display.
# usage: example/run.sh <app folder> <font name, or a .ttf file to copy into the fonts> <hud tga>
set -e
repo=$(cd "$(dirname "$0")/.." && pwd)
app=$(realpath -m "$1")
font=$2
tga=$(realpath "$3")
fonts="$app/tmpData/console/c:/Windows/Fonts"
if [ ! -d "$app/tmpData" ]; then
    mkdir -p "$app/settings" "$app/tmpData/hud/gfx/2d" "$fonts"
    cp "$repo/settings/options.ini" "$app/settings/"
    cp /usr/share/fonts/truetype/dejavu/*.ttf "$fonts/"
fi
if [ -f "$font" ]; then
    cp "$font" "$fonts/"
    font=$(basename "$font" .ttf)
fi
dotnet build "$repo/example" -nologo -v q
PATH="$repo/stubs:$PATH" MONO_IOMAP=all xvfb-run -a mono "$repo/example/bin/Debug/net48/Example.exe" "$app" "$font" "$tga"
