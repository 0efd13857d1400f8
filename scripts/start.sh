#!/usr/bin/env bash
# Builds and starts DrareVia with the web-services stand-in behind http_proxy; under xvfb-run when
# there is no display.
source "$(dirname "$0")/common.sh"

if [ -n "${DISPLAY:-}" ]; then
  mono 003_DrareVia/bin/Debug/DrareVia.exe
else
  xvfb-run -a -s "-screen 0 1400x1000x24" mono 003_DrareVia/bin/Debug/DrareVia.exe
fi
