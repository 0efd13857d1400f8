#!/usr/bin/env bash
# Builds and starts DrareVia with the web-services stand-in behind http_proxy; on a virtual display
# (Xvfb) when there is no display.
source "$(dirname "$0")/common.sh"

[ -n "${DISPLAY:-}" ] || start_display
mono DrareVia/bin/Debug/DrareVia.exe
