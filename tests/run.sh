#!/bin/bash
# End-to-end test: runs the built QuickUpdater.exe in a fresh install folder against stubs/update-server.sh.
root=$(cd "$(dirname "$0")/.." && pwd)
tmp=$(mktemp -d)
pass=0 fail=0
check() { # $1: what is checked; the rest: the command that must succeed
  local what=$1; shift
  if "$@"; then pass=$((pass + 1)); else fail=$((fail + 1)); echo "FAIL: $what"; fi
}
port=$(python3 -c 'import socket; s = socket.socket(); s.bind(("127.0.0.1", 0)); print(s.getsockname()[1])')
TMPDIR=$tmp bash "$root/stubs/update-server.sh" "$port" > "$tmp/server.log" 2>&1 &
server=$!
trap 'kill $server $tool 2>/dev/null; wait 2>/dev/null; rm -rf "$tmp"' EXIT
for i in $(seq 100); do (exec 3<> "/dev/tcp/127.0.0.1/$port") 2>/dev/null && break; sleep 0.2; done

install=$tmp/install
mkdir -p "$install/QuickTool/Serenity" "$install/Serenity" "$tmp/elsewhere"
cp "$root"/src/bin/Debug/net48/* "$install/"
cd "$install"
echo old > OldTool.dll
echo setting=1 > settings.ini
echo notes > notes.txt
echo leftover > QuickTool.zip
echo leftover > QuickTool/leftover.dll
echo leftover > QuickTool/Serenity/leftover.cfg
echo old > Serenity/serenity.cfg
echo keep > "$tmp/elsewhere/keep.dll"
cp "$(command -v sleep)" "$tmp/Quick Tool"
"$tmp/Quick Tool" 300 &
tool=$!
sleep 0.5
update() { echo "$1" | MONO_IOMAP=all mono "$install/QuickUpdater.exe" "http://127.0.0.1:$port/raw/latest" 2>&1; }

out=$(update y)
echo "$out"
wait $tool 2> /dev/null
check "the running tool was killed" test $? -eq 137
check "the kill was reported" grep -q "killed the process" <<< "$out"
check "old tool files are deleted" test ! -e OldTool.dll
check "the .ini and .txt stay" test -f settings.ini -a -f notes.txt
for f in "Quick Tool.exe" QuickTool.dll Serenity/serenity.cfg Sound/click.wav COD4Menus/Menu1/menu.gsc WAWMenus/Menu1/menu.gsc; do
  check "$f is installed" test -f "$f"
done
check "an installed file is replaced by the new one" grep -qx sample Serenity/serenity.cfg
check "QuickTool.zip and QuickTool/ are cleaned up" test ! -e QuickTool.zip -a ! -e QuickTool
check "y launches the tool" grep -q "Quick Tool started" <<< "$out"

out=$(cd "$tmp/elsewhere" && update n)
echo "$out"
check "a second run installs the tool again" test -f "Quick Tool.exe"
check "a run from another folder leaves that folder alone" test -f "$tmp/elsewhere/keep.dll"
check "n launches nothing" test -n "${out##*Quick Tool started*}"

echo "$pass passed, $fail failed"
[ "$fail" -eq 0 ]
