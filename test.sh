#!/usr/bin/env bash
# Builds the library, the host example, the stand-in scoring server and the tests, starts the
# stand-in on a free loopback port, and runs every test under Mono (on Xvfb when there is no
# display). Needs: the dotnet SDK, mono-complete, xvfb and xauth.
set -euo pipefail
cd "$(dirname "$0")"

dotnet build -nologo -v q stubs/ScoringServer
dotnet build -nologo -v q example/HostExample
dotnet build -nologo -v q tests/eJudgeController.Tests

port=$(python3 -c 'import socket; s = socket.socket(); s.bind(("127.0.0.1", 0)); print(s.getsockname()[1])')
export SCORING_SERVER_URL="http://127.0.0.1:$port"
dotnet stubs/ScoringServer/bin/Debug/net10.0/ScoringServer.dll --urls "$SCORING_SERVER_URL" --Groups RED,GREEN,TEAL &
server=$!
trap 'kill $server 2>/dev/null || true' EXIT
for _ in $(seq 1 100); do
    curl -sf "$SCORING_SERVER_URL/api/ejudge/groups" >/dev/null && break
    sleep 0.2
done

packages=$(dotnet nuget locals global-packages --list | sed 's/^global-packages: //')
runner=(mono "$packages/xunit.runner.console/2.9.3/tools/net48/xunit.console.exe")
[ -n "${DISPLAY:-}" ] || runner=(xvfb-run -a "${runner[@]}")
set +e
"${runner[@]}" tests/eJudgeController.Tests/bin/Debug/net48/eJudgeController.Tests.dll | tee test-output.txt
status=${PIPESTATUS[0]}
set -e
# One plain closing line: passed and failed counts.
sed -n 's/.*Total: \([0-9]*\), Errors: \([0-9]*\), Failed: \([0-9]*\), Skipped: \([0-9]*\).*/\1 \2 \3 \4/p' test-output.txt | tail -1 |
    while read -r total errors failed skipped; do
        echo "$((total - failed - skipped)) passed, $((failed + errors)) failed, $skipped skipped"
    done
rm -f test-output.txt
exit "$status"
