#!/bin/sh
# Installs what a fresh machine lacks, builds the solution and runs every test assembly under
# Mono. The last line is "N passed, N failed"; the exit code is 0 only when all passed.
set -e
cd "$(dirname "$0")"

if ! command -v mono >/dev/null || ! command -v mono-service >/dev/null || ! command -v sqlite3 >/dev/null; then
    apt-get update -q
    DEBIAN_FRONTEND=noninteractive apt-get install -y -q mono-complete sqlite3 libsqlite3-0
fi

dotnet build Suite.slnx -c Release -nologo -v q

export MONO_IOMAP=all
runner=$(find "${NUGET_PACKAGES:-$HOME/.nuget/packages}/xunit.runner.console/2.9.3/tools/net48" -name xunit.console.exe | head -1)
results=$(mktemp -d)
status=0
# The tests share the service's data folders under /usr/share: one run at a time on a machine.
exec 9>/tmp/suite-tests.lock
flock 9
for dll in tests/*/bin/Release/*.Tests.dll; do
    name=$(basename "$dll" .dll)
    mono "$runner" "$dll" -noappdomain -parallel none -xml "$results/$name.xml" || status=1
done

python3 - "$results" <<'PY'
import glob, sys, xml.etree.ElementTree as ET
passed = failed = 0
for f in glob.glob(sys.argv[1] + "/*.xml"):
    for a in ET.parse(f).getroot().iter("assembly"):
        passed += int(a.get("passed", 0))
        failed += int(a.get("failed", 0)) + int(a.get("errors", 0))
print(f"{passed} passed, {failed} failed")
sys.exit(1 if failed or not passed else 0)
PY
[ $status -eq 0 ]
