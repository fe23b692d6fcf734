#!/usr/bin/env python3
"""Stand-in for the HTTP server behind the RESTful source (SOLDERA.Common.API NormTaskBussiness ->
REST2CSVTransform -> Http2TableCsv.XmlTetris): it GETs Uri + ApiPathComputers, then each URI the
connection's GetComputerIdList script makes of that list, with a WebClient holding the task's
UserName/Password as a NetworkCredential, i.e. HTTP Basic sent after a 401 challenge.

Usage: python3 restxml.py PORT FOLDER USER PASSWORD    (listens on 127.0.0.1:PORT)
GET /<path> with Basic USER:PASSWORD sends FOLDER/<path>, or FOLDER/<path>.xml when <path> is no
file (so a list and its items, e.g. JSSResource/computers and JSSResource/computers/id/1, can both
be served); the query string is ignored. No or wrong credentials -> 401 with a Basic challenge,
no such file -> 404. Stop with SIGTERM or Ctrl-C.
"""
import base64, os, sys
from http.server import BaseHTTPRequestHandler, ThreadingHTTPServer
from urllib.parse import urlsplit, unquote


class Handler(BaseHTTPRequestHandler):
    wbufsize = -1  # headers and body leave in one write, as a server sends a small reply
    def reply(self, code, data, headers=()):
        self.send_response(code)
        for name, value in headers:
            self.send_header(name, value)
        self.send_header('Content-Length', str(len(data)))
        self.end_headers()
        self.wfile.write(data)

    def do_GET(self):
        if self.headers.get('Authorization', '') != expected:
            return self.reply(401, b'Unauthorized', [('WWW-Authenticate', 'Basic realm="rest-xml stand-in"')])
        path = os.path.realpath(os.path.join(folder, unquote(urlsplit(self.path).path).lstrip('/')))
        if not os.path.isfile(path):
            path += '.xml'
        if not path.startswith(folder + os.sep) or not os.path.isfile(path):
            return self.reply(404, b'Not Found')
        with open(path, 'rb') as f:
            self.reply(200, f.read(), [('Content-Type', 'application/xml')])


if __name__ == '__main__':
    folder = os.path.realpath(sys.argv[2])
    expected = 'Basic ' + base64.b64encode(('%s:%s' % (sys.argv[3], sys.argv[4])).encode()).decode()
    try:
        ThreadingHTTPServer(('127.0.0.1', int(sys.argv[1])), Handler).serve_forever()
    except KeyboardInterrupt:
        pass
