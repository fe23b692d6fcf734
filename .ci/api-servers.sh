#!/usr/bin/env bash
# Starts the ILMT stand-in (127.0.0.1:18081) and the RESTful XML stand-in (127.0.0.1:18082) with
# their sample data, unless something already answers on the port. Idempotent; run from the repo root.
#   ILMT: user ilmt_admin / password Stand-in-1, token 3f9c2b7e41d84a06b1c5e9d2a8f07b64,
#         table config stubs/ilmt/sample/ilmt-tables.xml -> http://127.0.0.1:18081/
#   REST: Basic user rest_user / password Stand-in-1 -> http://127.0.0.1:18082/JSSResource/computers
set -e
up() { (exec 3<>"/dev/tcp/127.0.0.1/$1") 2>/dev/null; }
start() {
  local port=$1; shift
  if ! up "$port"; then
    nohup python3 "$@" > "${TMPDIR:-/tmp}/stand-in-$port.log" 2>&1 &
    for i in $(seq 1 50); do up "$port" && break; sleep 0.2; done
    up "$port" || { echo "stand-in on $port did not start; see ${TMPDIR:-/tmp}/stand-in-$port.log" >&2; exit 1; }
  fi
}
start 18081 stubs/ilmt/ilmt.py 18081 stubs/ilmt/sample/data stubs/ilmt/sample/credentials.json
start 18082 stubs/rest-xml/restxml.py 18082 stubs/rest-xml/sample rest_user Stand-in-1
