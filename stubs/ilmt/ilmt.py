#!/usr/bin/env python3
"""Stand-in for an ILMT (BigFix Inventory) server's REST API, as far as SOLDERA.API.ILMT
HelperClient uses it (TestILMTConnection, LogBigFixDetails, getClusterData, ReadAndExecute).

Usage: python3 ilmt.py PORT DATA_DIR CREDENTIALS.json    (listens on 127.0.0.1:PORT)
CREDENTIALS.json: {"user": "...", "password": "...", "token": "..."}

POST /api/get_token  body {"user": U, "password": P} -> {"token": T}; wrong user/password -> 401.
GET  /api/sam/<resource>?token=T[&offset=N&limit=M][&columns[]=C...] answers from
     DATA_DIR/<resource>.json: a JSON array of rows gives {"total": all rows, "rows": the page
     from offset, at most limit rows, only the named columns}; a JSON object (about.json) is sent
     as it is. Wrong or missing token -> 401, no such file -> 404. Stop with SIGTERM or Ctrl-C.
"""
import json, os, sys
from http.server import BaseHTTPRequestHandler, ThreadingHTTPServer
from urllib.parse import urlsplit, parse_qs


class Handler(BaseHTTPRequestHandler):
    def reply(self, code, body):
        data = json.dumps(body).encode()
        self.send_response(code)
        self.send_header('Content-Type', 'application/json')
        self.send_header('Content-Length', str(len(data)))
        self.end_headers()
        self.wfile.write(data)

    def do_POST(self):
        if urlsplit(self.path).path.strip('/') != 'api/get_token':
            return self.reply(404, {'error': 'not found'})
        try:
            login = json.loads(self.rfile.read(int(self.headers.get('Content-Length', 0))) or b'{}')
        except ValueError:
            login = {}
        if login.get('user') != creds['user'] or login.get('password') != creds['password']:
            return self.reply(401, {'error': 'invalid user name or password'})
        self.reply(200, {'token': creds['token']})

    def do_GET(self):
        url = urlsplit(self.path)
        query = parse_qs(url.query)
        resource = url.path.strip('/')
        if not resource.startswith('api/sam/'):
            return self.reply(404, {'error': 'not found'})
        if query.get('token', [''])[0] != creds['token']:
            return self.reply(401, {'error': 'invalid token'})
        file = os.path.realpath(os.path.join(data_dir, resource[len('api/sam/'):] + '.json'))
        if not file.startswith(data_dir + os.sep) or not os.path.isfile(file):
            return self.reply(404, {'error': 'unknown resource ' + resource})
        with open(file, encoding='utf-8') as f:
            rows = json.load(f)
        if not isinstance(rows, list):
            return self.reply(200, rows)
        offset = int(query.get('offset', ['0'])[0])
        limit = int(query.get('limit', [str(len(rows))])[0])
        page = rows[offset:offset + limit]
        columns = query.get('columns[]')
        if columns:
            page = [dict((c, r[c]) for c in columns if c in r) for r in page]
        self.reply(200, {'total': len(rows), 'rows': page})


if __name__ == '__main__':
    data_dir = os.path.realpath(sys.argv[2])
    with open(sys.argv[3], encoding='utf-8') as f:
        creds = json.load(f)
    try:
        ThreadingHTTPServer(('127.0.0.1', int(sys.argv[1])), Handler).serve_forever()
    except KeyboardInterrupt:
        pass
