#!/usr/bin/env python3
"""Stand-in for the directory (AD FS) sign-in page that Athena ADCredentials signs in at (AD_Url).

Usage: python3 signin.py PORT USERS.json     (listens on 127.0.0.1:PORT, page http://127.0.0.1:PORT/adfs/ls/)

GET gives the sign-in form (UserName, Password). A POST with a user and password from USERS.json,
  {"user": {"Password": "...", "Roles": ["arn:aws:iam::ACCOUNT:role/R,arn:aws:iam::ACCOUNT:saml-provider/P"]}}
gives the page that carries the SAMLResponse (base64 SAML 2.0 Response naming the roles, the session
name and duration), which STS AssumeRoleWithSAML takes; any other user or password gets the form
again with an error, as the real page does.
"""
import base64, html, json, sys, urllib.parse, uuid
from datetime import datetime, timedelta, timezone
from http.server import BaseHTTPRequestHandler, ThreadingHTTPServer

FORM = ('<html><body>%s<form method="post" action="/adfs/ls/">'
        '<input type="text" name="UserName" value="" /><input type="password" name="Password" value="" />'
        '<input type="hidden" name="AuthMethod" value="FormsAuthentication" /></form></body></html>')


def attribute(name, values):
    return ('<saml:Attribute Name="%s">' % name + ''.join(
        '<saml:AttributeValue>%s</saml:AttributeValue>' % html.escape(v) for v in values) + '</saml:Attribute>')


def saml_response(user, roles):
    now = datetime.now(timezone.utc)
    stamp = lambda t: t.strftime('%Y-%m-%dT%H:%M:%SZ')
    return ('<samlp:Response xmlns:samlp="urn:oasis:names:tc:SAML:2.0:protocol" ID="_%s" Version="2.0" IssueInstant="%s">'
            '<saml:Assertion xmlns:saml="urn:oasis:names:tc:SAML:2.0:assertion" ID="_%s" Version="2.0" IssueInstant="%s">'
            '<saml:Subject><saml:NameID>%s</saml:NameID></saml:Subject>'
            '<saml:Conditions NotBefore="%s" NotOnOrAfter="%s" />'
            '<saml:AttributeStatement>%s%s%s</saml:AttributeStatement></saml:Assertion></samlp:Response>') % (
        uuid.uuid4().hex, stamp(now), uuid.uuid4().hex, stamp(now), html.escape(user), stamp(now), stamp(now + timedelta(hours=1)),
        attribute('https://aws.amazon.com/SAML/Attributes/RoleSessionName', [user]),
        attribute('https://aws.amazon.com/SAML/Attributes/SessionDuration', ['3600']),
        attribute('https://aws.amazon.com/SAML/Attributes/Role', roles))


class Handler(BaseHTTPRequestHandler):
    def reply(self, page):
        body = page.encode()
        self.send_response(200)
        self.send_header('Content-Type', 'text/html; charset=utf-8')
        self.send_header('Content-Length', str(len(body)))
        self.end_headers()
        self.wfile.write(body)

    def do_GET(self):
        self.reply(FORM % '')

    def do_POST(self):
        form = urllib.parse.parse_qs(self.rfile.read(int(self.headers.get('Content-Length', 0))).decode())
        user, password = form.get('UserName', [''])[0], form.get('Password', [''])[0]
        known = self.server.users.get(user)
        if not known or known['Password'] != password:
            return self.reply(FORM % '<span id="errorText">Incorrect user ID or password.</span>')
        assertion = base64.b64encode(saml_response(user, known['Roles']).encode()).decode()
        self.reply('<html><body><form method="POST" action="https://signin.aws.amazon.com/saml">'
                   '<input type="hidden" name="SAMLResponse" value="%s" /></form></body></html>' % assertion)


if __name__ == '__main__':
    server = ThreadingHTTPServer(('127.0.0.1', int(sys.argv[1])), Handler)
    with open(sys.argv[2], encoding='utf-8') as f:
        server.users = json.load(f)
    server.serve_forever()
