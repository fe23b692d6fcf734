#!/usr/bin/env bash
# Starts moto (stand-in for AWS EC2/Athena/STS) on 127.0.0.1:5000 unless it already answers there.
# Idempotent. Run from the repo root: moto's server imports flask_cors, shimmed by stubs/moto-flask-cors.
# Clients reach it with AWS_ENDPOINT_URL=http://127.0.0.1:5000 (any key id/secret, e.g. "testing").
set -e
up() { python3 -c "import urllib.request; urllib.request.urlopen('http://127.0.0.1:5000/moto-api/', timeout=2)" 2>/dev/null; }
if ! up; then
  PYTHONPATH="$(pwd)/stubs/moto-flask-cors${PYTHONPATH:+:$PYTHONPATH}" \
    nohup python3 -m moto.server -H 127.0.0.1 -p 5000 > "${TMPDIR:-/tmp}/moto-server.log" 2>&1 &
  for i in $(seq 1 100); do up && break; sleep 0.2; done
  up || { echo "moto did not start; see ${TMPDIR:-/tmp}/moto-server.log" >&2; exit 1; }
fi
