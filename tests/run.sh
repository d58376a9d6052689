#!/usr/bin/env bash
# The project's test command: builds everything, starts the AI stand-in server,
# and runs the xunit tests under Mono.
set -euo pipefail
root="$(cd "$(dirname "${BASH_SOURCE[0]}")/.." && pwd)"
cd "$root"

dotnet build "$root/ZenveRo.slnx" -c Release

# The AI stand-in server on a free port with a random key.
port=""
for _ in $(seq 50); do
    candidate=$((20000 + RANDOM % 40000))
    if ! (exec 3<>"/dev/tcp/127.0.0.1/$candidate") 2>/dev/null; then
        port=$candidate
        break
    fi
done
[ -n "$port" ] || { echo "no free port found" >&2; exit 1; }
key="sk-test-$(od -An -N12 -tx1 /dev/urandom | tr -d ' \n')"
dotnet "$root/stubs/AIServer/bin/Release/net10.0/AIServer.dll" "$port" "$key" &
server=$!
trap 'kill "$server" 2>/dev/null || true' EXIT
for _ in $(seq 100); do
    if (exec 3<>"/dev/tcp/127.0.0.1/$port") 2>/dev/null; then
        break
    fi
    kill -0 "$server" 2>/dev/null || { echo "AI stand-in server did not start" >&2; exit 1; }
    sleep 0.2
done
export ZENVERO_AI_ADDRESS="http://127.0.0.1:$port/v1"
export ZENVERO_AI_KEY="$key"

packages="${NUGET_PACKAGES:-$(dotnet nuget locals global-packages -l | sed 's/^global-packages: //')}"
log="$root/tests/bin/xunit.log"
set +e
xvfb-run -a mono --debug "${packages%/}/xunit.runner.console/2.9.3/tools/net48/xunit.console.exe" \
    "$root/tests/bin/Release/net48/Tests.dll" -xml "$root/tests/bin/xunit.xml" | tee "$log"
status=${PIPESTATUS[0]}
set -e
# The summary as a plain closing line: "xunit: N passed, N failed, N skipped".
sed -n 's/.*Total: \([0-9]*\), Errors: \([0-9]*\), Failed: \([0-9]*\), Skipped: \([0-9]*\).*/\1 \2 \3 \4/p' "$log" |
    awk '{ total += $1; errors += $2; failed += $3; skipped += $4 }
         END { printf "xunit: %d passed, %d failed, %d skipped\n", total - errors - failed - skipped, errors + failed, skipped }'
exit "$status"
