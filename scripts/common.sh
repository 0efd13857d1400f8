# Shared by test.sh and start.sh: installs what is missing (Debian packages), builds everything, and
# starts the web-services stand-in on a free port of 127.0.0.1 ($PORT), stopped when the script ends;
# start_display starts a virtual display.
set -euo pipefail
cd "$(dirname "${BASH_SOURCE[0]}")/.."

missing=()
command -v mono >/dev/null || missing+=(mono-complete)
command -v Xvfb >/dev/null || missing+=(xvfb)
command -v sqlite3 >/dev/null || missing+=(sqlite3)
command -v xdotool >/dev/null || missing+=(xdotool)
if ((${#missing[@]})); then
  apt-get update -qq
  DEBIAN_FRONTEND=noninteractive apt-get install -y -qq "${missing[@]}" >/dev/null
fi

dotnet build DrareVia.slnx -nologo -v q -clp:ErrorsOnly

RUN=$(mktemp -d)
PORT=$(python3 -c 'import socket; s = socket.socket(); s.bind(("127.0.0.1", 0)); print(s.getsockname()[1])')
python3 stubs/WebServices/webservices.py --port "$PORT" --data "$RUN/webservices" >"$RUN/webservices.log" 2>&1 &
PIDS=($!)
trap 'kill "${PIDS[@]}" 2>/dev/null || true' EXIT
until python3 -c "import socket; socket.create_connection(('127.0.0.1', $PORT), 1)" 2>/dev/null; do sleep 0.2; done
export http_proxy="http://127.0.0.1:$PORT"

# A display of its own: Xvfb on a free display number, which it writes once it is ready.
start_display() {
  Xvfb -displayfd 3 -screen 0 1400x1000x24 -nolisten tcp 3>"$RUN/display" 2>"$RUN/xvfb.log" &
  PIDS+=($!)
  until [ -s "$RUN/display" ]; do sleep 0.2; done
  export DISPLAY=":$(cat "$RUN/display")"
}
