#!/usr/bin/env bash
# Builds and runs every test project under Xvfb, with HOME a fresh folder and http_proxy pointing at
# the web-services stand-in; ends with "N passed, N failed" and fails when a test fails.
source "$(dirname "$0")/common.sh"

NUNIT="$(dotnet nuget locals global-packages --list | sed 's/^global-packages: //')nunit.consolerunner/3.16.3/tools/nunit3-console.exe"
export HOME="$RUN/home" XDG_DATA_HOME="$RUN/home/.local/share" XDG_CONFIG_HOME="$RUN/home/.config"
mkdir -p "$HOME"

start_display
status=0
mono "$NUNIT" --noheader --result="$RUN/TestResult.xml" \
  DrareVia.Core.UnitTests/bin/Debug/DrareVia.Core.UnitTests.dll \
  DrareVia.Core.IntegrationTests/bin/Debug/DrareVia.Core.IntegrationTests.dll \
  DrareVia.Tests/bin/Debug/DrareVia.Tests.dll || status=$?

python3 - "$RUN/TestResult.xml" <<'PY'
import sys, xml.etree.ElementTree as ET
run = ET.parse(sys.argv[1]).getroot()
print('%s passed, %s failed' % (run.get('passed'), run.get('failed')))
PY
exit $status
