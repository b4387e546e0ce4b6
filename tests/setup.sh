#!/usr/bin/env bash
# Runs src/Setup.csproj's Setup.exe under Mono, each case on its own temporary HOME; needs a DISPLAY (xvfb-run -a).
cd "$(dirname "$0")/.." || exit 1
dotnet build src/Setup.csproj -nologo -v q || exit 1
setup=$PWD/src/bin/Debug/net48/Setup.exe passed=0 failed=0
fresh() {
  export HOME=$(mktemp -d)
  install=$HOME/.local/share/Programs/MeldeTo
  run=$HOME/.mono/registry/CurrentUser/software/microsoft/windows/currentversion/run
  mkdir -p "$run"
}
# ends the MeldeTo that Setup started, then counts the case
result() {
  kill $(pgrep -f "$install/MeldeTo.exe") 2>/dev/null
  if [ "$2" = 0 ]; then passed=$((passed + 1)); else failed=$((failed + 1)); echo "FAIL: $1"; fi
}

fresh
mono "$setup" &&
  cmp -s "$install/MeldeTo.exe" stubs/bin/Debug/net48/MeldeTo.exe &&
  [ -s "$install/Renci.SshNet.dll" ] &&
  grep -qF "&quot;$install/MeldeTo.exe&quot; /tray<" "$run/values.xml" &&
  pgrep -f "$install/MeldeTo.exe" >/dev/null
result install $?

fresh
mkdir -p "$install" && cp /bin/sleep "$install/MeldeTo.exe"
# a running MeldeTo that, once killed, ends only when its stopped tracer goes on a second later
strace -o /dev/null "$install/MeldeTo.exe" 60 & tracer=$!
sleep 0.5; kill -STOP $tracer; (sleep 1; kill -CONT $tracer) &
timeout 10 mono "$setup"
cmp -s "$install/MeldeTo.exe" stubs/bin/Debug/net48/MeldeTo.exe
result "reinstall over a running MeldeTo that is slow to end" $?
wait $tracer 2>/dev/null

fresh
mkdir -p "$HOME/.local/share" && touch "$HOME/.local/share/Programs"
mono "$setup" & box=$!
for i in $(seq 20); do sleep 0.5; xwininfo -root -tree | grep -q '"MeldeTo Setup"' && break; done
xwininfo -root -tree | grep -q '"MeldeTo Setup"' && ! pgrep -f "$install/MeldeTo.exe" >/dev/null
shown=$?; kill $box; wait $box 2>/dev/null
result "message box when the install folder can't be made" $shown

echo "$passed passed, $failed failed"
[ "$failed" = 0 ]
