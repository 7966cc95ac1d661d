#!/bin/bash
# Stand-in for QuickUpdater's update server, which can't be reached from here.
# Publishes a sample update in a temp folder and serves it on 127.0.0.1:PORT.
# Its "Quick Tool.exe" is a stand-in for the real tool too: it only says that it started.
# Usage: bash stubs/update-server.sh PORT   (then run the updater with http://127.0.0.1:PORT/raw/latest)
set -e
port=${1:?usage: update-server.sh PORT}
cd "$(mktemp -d)"
mkdir -p QuickTool/Serenity QuickTool/Sound QuickTool/COD4Menus/Menu1 QuickTool/WAWMenus/Menu1 raw
echo 'class Tool { static void Main() { System.Console.WriteLine("Quick Tool started (stand-in)"); } }' > tool.cs
mcs -out:"QuickTool/Quick Tool.exe" tool.cs
echo sample > QuickTool/QuickTool.dll
echo sample > QuickTool/Serenity/serenity.cfg
echo sample > QuickTool/Sound/click.wav
echo sample > QuickTool/COD4Menus/Menu1/menu.gsc
echo sample > QuickTool/WAWMenus/Menu1/menu.gsc
python3 -m zipfile -c QuickTool.zip QuickTool
printf 'http://127.0.0.1:%s/QuickTool.zip' "$port" > raw/latest
exec python3 -m http.server "$port" --bind 127.0.0.1
