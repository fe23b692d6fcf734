#!/usr/bin/env python3
"""Stand-in for the TellaRo password provider: the local agent that TellaRo.AIM.NetPasswordSDK
(PasswordSDK.GetPassword, used by TellaRoLib TellaRoPasswordReader) asks for a password.

Usage: python3 provider.py PORT VAULT.json     (listens on 127.0.0.1:PORT; the SDK's default is 18900)

Speaks TellaRo.AIM.NetPasswordSDK's own message: one UTF-8 line of XML per message, <Message><Header>...</Header>
<Elements>base64 of the Elements XML</Elements></Message>. A PasswordRequest's Query
("Safe=S;Folder=F;Object=O;UserName=U;...") is looked up in VAULT.json,
  {"Safe": {"Folder": {"Object": {"Password": "...", "UserName": "...", ...}}}}
Safe must match; Folder and Object when given; every other query key must equal the object's
property of that name (QueryFormat 2: as a regular expression). One match gives a PasswordResponse
(Password; PassProps = the other properties and Safe/Folder/Object); none or several give an
ErrorResponse. When the request sends a CredFileHash, the file at CredFilePath must hash to it.
"""
import base64, hashlib, json, re, socketserver, sys
import xml.etree.ElementTree as ET


def sub(parent, tag, text=None):
    node = ET.SubElement(parent, tag)
    if text is not None:
        node.text = str(text)
    return node


def answer(element, vault):
    base = element.find('RequestBase')
    request = base.find('PasswordRequest')
    descs = {e.tag.lower(): e.get('Value', '') for e in base.find('AppDescs')}
    query = request.findtext('Query', '')
    print('request AppID=%s CredFilePath=%s Query=%s' % (descs.get('appid', ''), descs.get('credfilepath', ''), query), flush=True)
    if descs.get('credfilehash'):
        try:
            with open(descs.get('credfilepath', ''), encoding='utf-8-sig', newline='') as f:
                ok = hashlib.sha256(f.read().replace('\r', '').encode()).hexdigest() == descs['credfilehash'].lower()
        except OSError:
            ok = False
        if not ok:
            return 'ErrorResponse', {'ErrorCode': 3, 'ErrorMsg': 'Credential file [%s] does not match the hash sent with the request' % descs.get('credfilepath', '')}
    keys = dict((k.strip().lower(), v) for k, _, v in (p.partition('=') for p in query.split(';') if p))
    if request.findtext('QueryFormat') == '2':
        same = lambda want, have: re.fullmatch(want, have, re.I) is not None
    else:
        same = lambda want, have: want.lower() == have.lower()
    found = []
    for safe, folders in vault.items():
        for folder, objects in folders.items():
            for name, props in objects.items():
                have = dict((k, str(v)) for k, v in props.items())
                have.update(Safe=safe, Folder=folder, Object=name)
                lower = dict((k.lower(), v) for k, v in have.items())
                if 'safe' in keys and all(k in lower and same(v, lower[k]) for k, v in keys.items()):
                    found.append(have)
    if len(found) != 1:
        return 'ErrorResponse', {'ErrorCode': 1 if not found else 2, 'ErrorMsg': 'Password object matching query [%s] was %s' % (query, 'not found' if not found else 'found more than once')}
    password = found[0].pop('Password', '')
    return 'PasswordResponse', {'Password': password, 'PassProps': found[0], 'PasswordChangeInProcess': 'False'}


class Handler(socketserver.StreamRequestHandler):
    def handle(self):
        for line in self.rfile:
            message = ET.fromstring(line)
            elements = ET.fromstring(base64.b64decode(message.findtext('Elements')))
            kind, values = answer(elements.find('Element'), self.server.vault)
            out = ET.Element('Elements')
            element = sub(out, 'Element')
            sub(element, 'ElementType', kind)
            response_base = sub(element, 'ResponseBase')
            sub(response_base, 'ResponseID', 0)
            body = sub(response_base, kind)
            for key, value in values.items():
                node = sub(body, key, None if isinstance(value, dict) else value)
                for name, text in (value.items() if isinstance(value, dict) else ()):
                    sub(node, name).set('Value', text)
            reply = ET.Element('Message')
            header = sub(reply, 'Header')
            sub(header, 'ProtocolVersion', message.findtext('Header/ProtocolVersion'))
            sub(header, 'ProtocolInfo', 0)
            sub(reply, 'Elements', base64.b64encode(ET.tostring(out, encoding='unicode').encode()).decode())
            self.wfile.write((ET.tostring(reply, encoding='unicode') + '\n').encode())


if __name__ == '__main__':
    server = socketserver.ThreadingTCPServer(('127.0.0.1', int(sys.argv[1])), Handler, bind_and_activate=False)
    server.allow_reuse_address = True
    server.daemon_threads = True
    server.server_bind()
    server.server_activate()
    with open(sys.argv[2], encoding='utf-8') as f:
        server.vault = json.load(f)
    server.serve_forever()
