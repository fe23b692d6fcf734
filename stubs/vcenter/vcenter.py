#!/usr/bin/env python3
"""Stands in for a VMware vCenter Server's vSphere Web Services API (vim25 SOAP, the /sdk endpoint),
as far as soldera.Extractor's vCenterESXHostInfo uses it through Vim25Api's VimService: RetrieveServiceContent, Login
(session cookie vmware_soap_session; a wrong user or password gets the InvalidLogin fault),
RetrieveProperties and RetrievePropertiesEx (ObjectSpec + TraversalSpec/SelectionSpec walk,
PropertySpec types and pathSets; pages of options/maxObjects, the rest by token through
ContinueRetrievePropertiesEx). The inventory (folders, datacenter, two hosts, datastores, three
VMs) is inventory.xml beside this file, each property written as vCenter sends it.
Usage: python3 vcenter.py PORT [INVENTORY]  -> http://127.0.0.1:PORT/sdk
"""
import os, sys, uuid, datetime
import xml.etree.ElementTree as ET
from http.cookies import SimpleCookie
from http.server import BaseHTTPRequestHandler, ThreadingHTTPServer
from xml.sax.saxutils import escape, quoteattr

V, XSI = '{urn:vim25}', '{http://www.w3.org/2001/XMLSchema-instance}'
SUBTYPES = {'ClusterComputeResource': 'ComputeResource'}
inv = ET.parse(sys.argv[2] if len(sys.argv) > 2 else os.path.join(os.path.dirname(__file__), 'inventory.xml')).getroot()
objs = {o.get('value'): o for o in inv.iter(V + 'obj')}
sessions = set()
pages = {}


def txt(e, tag):
    c = e.find(V + tag)
    return None if c is None else c.text


def is_a(t, want):
    return t == want or SUBTYPES.get(t) == want


def xml(e):
    """Writes an inventory element out again, in the reply's default namespace (urn:vim25)."""
    tag = e.tag[len(V):]
    attrs = ''.join(' %s=%s' % (k.replace(XSI, 'xsi:'), quoteattr(v)) for k, v in e.attrib.items())
    return '<%s%s>%s%s</%s>' % (tag, attrs, escape((e.text or '').strip()), ''.join(xml(c) for c in e), tag)


def prop(o, path):
    return next((p for p in o.findall(V + 'propSet') if txt(p, 'name') == path), None)


def refs(o, path):
    p = prop(o, path)
    val = None if p is None else p.find(V + 'val')
    if val is None:
        return []
    return [val] if val.get(XSI + 'type') == 'ManagedObjectReference' else list(val)


def collect(spec):
    """Objects one PropertyFilterSpec reaches, in the order the walk meets them."""
    named = {txt(s, 'name'): s for s in spec.iter(V + 'selectSet') if s.find(V + 'path') is not None}
    found, seen = [], set()

    def visit(o, sels):
        for s in sels:
            ts = s if s.find(V + 'path') is not None else named.get(txt(s, 'name'))
            if ts is None or not is_a(o.get('type'), txt(ts, 'type')) or (o, ts) in seen:
                continue
            seen.add((o, ts))
            for r in refs(o, txt(ts, 'path')):
                c = objs.get(r.text)
                if c is None:
                    continue
                if txt(ts, 'skip') != 'true' and c not in found:
                    found.append(c)
                visit(c, ts.findall(V + 'selectSet'))

    for os_ in spec.findall(V + 'objectSet'):
        o = objs.get(txt(os_, 'obj'))
        if o is None:
            continue
        if txt(os_, 'skip') != 'true' and o not in found:
            found.append(o)
        visit(o, os_.findall(V + 'selectSet'))
    return found


def contents(spec):
    """ObjectContent bodies (obj + propSet) for the objects of the requested types."""
    out = []
    for o in collect(spec):
        pss = [ps for ps in spec.findall(V + 'propSet') if is_a(o.get('type'), txt(ps, 'type'))]
        if not pss:
            continue
        paths = list(dict.fromkeys(p.text for ps in pss for p in ps.findall(V + 'pathSet')))
        props = [prop(o, path) for path in paths]
        out.append('<obj type="%s">%s</obj>' % (o.get('type'), o.get('value')) + ''.join(xml(p) for p in props if p is not None))
    return out


def fault(msg, kind):
    return ('<soapenv:Fault><faultcode>ServerFaultCode</faultcode><faultstring>%s</faultstring><detail>'
            '<%sFault xmlns="urn:vim25" xsi:type="%s"/></detail></soapenv:Fault>' % (escape(msg), kind, kind))


class Handler(BaseHTTPRequestHandler):
    def do_POST(self):
        req = ET.fromstring(self.rfile.read(int(self.headers['Content-Length'])))
        op = req.find('{http://schemas.xmlsoap.org/soap/envelope/}Body')[0]
        name, cookie = op.tag[len(V):], None
        session = SimpleCookie(self.headers.get('Cookie', '')).get('vmware_soap_session')
        if name == 'RetrieveServiceContent':
            body = '<returnval>%s</returnval>' % ''.join(xml(c) for c in inv.find(V + 'serviceContent'))
        elif name == 'Login':
            if txt(op, 'userName') != inv.get('user') or txt(op, 'password') != inv.get('password'):
                return self.reply(500, fault('Cannot complete login due to an incorrect user name or password.', 'InvalidLogin'))
            key, now = str(uuid.uuid4()), datetime.datetime.utcnow().isoformat() + 'Z'
            sessions.add(key)
            cookie = 'vmware_soap_session=%s; Path=/; HttpOnly' % key
            body = ('<returnval><key>%s</key><userName>%s</userName><fullName>%s</fullName><loginTime>%s</loginTime>'
                    '<lastActiveTime>%s</lastActiveTime><locale>en</locale><messageLocale>en</messageLocale></returnval>'
                    % (key, escape(txt(op, 'userName')), escape(txt(op, 'userName')), now, now))
        elif session is None or session.value not in sessions:
            return self.reply(500, fault('The session is not authenticated.', 'NotAuthenticated'))
        elif name == 'RetrieveProperties':
            body = ''.join('<returnval>%s</returnval>' % c for s in op.findall(V + 'specSet') for c in contents(s))
        elif name in ('RetrievePropertiesEx', 'ContinueRetrievePropertiesEx'):
            if name == 'RetrievePropertiesEx':
                found = [c for s in op.findall(V + 'specSet') for c in contents(s)]
                size = int(txt(op.find(V + 'options'), 'maxObjects') or 0) or len(found) or 1
            elif txt(op, 'token') in pages:
                found, size = pages.pop(txt(op, 'token'))
            else:
                return self.reply(500, fault('The token is not valid.', 'InvalidArgument'))
            token = str(uuid.uuid4()) if len(found) > size else None
            if token:
                pages[token] = (found[size:], size)
            body = ('<returnval>%s%s</returnval>' % ('<token>%s</token>' % token if token else '',
                    ''.join('<objects>%s</objects>' % c for c in found[:size]))) if found else ''
        else:
            return self.reply(500, fault('Unable to resolve WSDL method name %s' % name, 'MethodNotFound'))
        self.reply(200, '<%sResponse xmlns="urn:vim25">%s</%sResponse>' % (name, body, name), cookie)

    def reply(self, status, body, cookie=None):
        data = ('<?xml version="1.0" encoding="UTF-8"?>\n<soapenv:Envelope xmlns:soapenv="http://schemas.xmlsoap.org/soap/envelope/" '
                'xmlns:xsd="http://www.w3.org/2001/XMLSchema" xmlns:xsi="http://www.w3.org/2001/XMLSchema-instance">'
                '<soapenv:Body>%s</soapenv:Body></soapenv:Envelope>' % body).encode('utf-8')
        self.send_response(status)
        self.send_header('Content-Type', 'text/xml; charset=utf-8')
        self.send_header('Content-Length', str(len(data)))
        if cookie:
            self.send_header('Set-Cookie', cookie)
        self.end_headers()
        self.wfile.write(data)


if __name__ == '__main__':
    ThreadingHTTPServer(('127.0.0.1', int(sys.argv[1])), Handler).serve_forever()
