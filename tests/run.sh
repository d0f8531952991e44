#!/usr/bin/env bash
# Builds every project and runs the xunit tests under mono and Xvfb; prints "N passed, N failed".
set -euo pipefail
cd "$(dirname "$0")/.."
dotnet build ElreVia.slnx -nologo -v q
if [ -z "${DISPLAY:-}" ]; then
  Xvfb :91 -screen 0 1280x1024x24 >/dev/null 2>&1 &
  xvfb=$!
  trap 'kill $xvfb' EXIT
  export DISPLAY=:91
  sleep 1
fi
runner=$(ls ~/.nuget/packages/xunit.runner.console/2.9.3/tools/net452/xunit.console.exe)
set +e
mono "$runner" tests/bin/Debug/net48/ElreVia.Tests.dll -xml tests/bin/results.xml -parallel none
code=$?
set -e
python3 - <<'PY'
import xml.etree.ElementTree as ET
a = ET.parse("tests/bin/results.xml").getroot().find("assembly")
print(f"{a.get('passed')} passed, {a.get('failed')} failed")
PY
exit $code
