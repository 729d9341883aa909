#!/usr/bin/env python3
"""A stand-in for the program's update server, written for this build.

It serves what the updaters of the program ask for, computed from a folder of files (--dir):

  DIR/Engine/*.dll            update engines (AutoUpdate fetches the newest one into Plugins)
  DIR/Bin, DIR/Plugins, DIR/Res/*.dll|*.exe
                              files for the program's Bin folder, its Plugins folder and its Res
                              folder under the application data

Pages, under http://127.0.0.1:PORT (the setting Synapse_UpdateServer):
  GET  /                      the ping of AutoUpdate
  GET  /updateEngine.xml      the engine definitions (the setting Synapse_UpdateEngineDefs):
                              <UpdateEngine><Product name="Synapse"><Version engine=".."
                              requiredProduct=".."><URL>..</URL></Version>..</Product></UpdateEngine>
  POST /check.php             Updater2's check: a multipart form whose part "StateOfSynapse" is
                              the XML of the client's files (<File Version=".." Location="Bin|
                              Plugins|Res">name</File>); the answer lists each file of the folder
                              that the client lacks or has in a lower file version:
                              <Updates><Update op="Add" target=".." file=".." version=".."
                              core=".." size=".." description="base64">URL</Update>..</Updates>
                              (core="true" for Bin: files the running program holds)
  GET  /files/<Target>/<name> the files themselves
  GET  /endUpdate.php?id=..   Updater2's report at exit (answered with 200, logged)

Start: python3 update_server.py --port 8080 --dir out/UpdateServer
"""
import argparse
import base64
import email.parser
import email.policy
import http.server
import os
import struct
import sys
import urllib.parse
import xml.etree.ElementTree as ET
from xml.sax.saxutils import escape, quoteattr

TARGETS = ("Bin", "Plugins", "Res")


def file_version(path):
    """The file version of a PE file (its VS_FIXEDFILEINFO), "0.0.0.0" if it has none."""
    with open(path, "rb") as f:
        data = f.read()
    i = data.find(b"\xbd\x04\xef\xfe")
    if i < 0:
        return "0.0.0.0"
    ms, ls = struct.unpack_from("<II", data, i + 8)
    return "%d.%d.%d.%d" % (ms >> 16, ms & 0xFFFF, ls >> 16, ls & 0xFFFF)


def vkey(v):
    try:
        return tuple(int(p) for p in v.split("."))
    except (AttributeError, ValueError):
        return ()


def files_of(folder):
    if not os.path.isdir(folder):
        return []
    return sorted(n for n in os.listdir(folder)
                  if n.lower().endswith((".dll", ".exe")) and os.path.isfile(os.path.join(folder, n)))


class Handler(http.server.BaseHTTPRequestHandler):
    protocol_version = "HTTP/1.1"

    def base(self):
        return "http://%s:%d" % self.server.server_address[:2]

    def send(self, body, ctype="text/xml; charset=utf-8", code=200):
        self.send_response(code)
        self.send_header("Content-Type", ctype)
        self.send_header("Content-Length", str(len(body)))
        self.end_headers()
        if self.command != "HEAD":
            self.wfile.write(body)

    def do_HEAD(self):
        self.do_GET()

    def do_GET(self):
        url = urllib.parse.urlsplit(self.path)
        parts = [urllib.parse.unquote(p) for p in url.path.split("/") if p]
        if not parts:
            self.send(b"update server\n", "text/plain")
        elif parts == ["updateEngine.xml"]:
            self.send(self.engines().encode("utf-8"))
        elif parts == ["endUpdate.php"]:
            q = urllib.parse.parse_qs(url.query).get("id", [""])[0]
            try:
                q = base64.b64decode(q).decode("utf-8", "replace")
            except ValueError:
                pass
            sys.stderr.write("endUpdate: %s\n" % q)
            self.send(b"ok\n", "text/plain")
        elif len(parts) == 3 and parts[0] == "files" and parts[1] in TARGETS + ("Engine",) \
                and parts[2] in files_of(os.path.join(self.server.dir, parts[1])):
            with open(os.path.join(self.server.dir, parts[1], parts[2]), "rb") as f:
                self.send(f.read(), "application/octet-stream")
        else:
            self.send(b"not found\n", "text/plain", 404)

    def do_POST(self):
        length = int(self.headers.get("Content-Length", "0"))
        body = self.rfile.read(length)
        if urllib.parse.urlsplit(self.path).path != "/check.php":
            self.send(b"not found\n", "text/plain", 404)
            return
        state = self.form_part(body, "StateOfSynapse")
        try:
            client = ET.fromstring(state)
        except ET.ParseError:
            self.send(b"bad state\n", "text/plain", 400)
            return
        self.send(self.updates(client).encode("utf-8"))

    def form_part(self, body, name):
        """The content of the form field `name` of a multipart/form-data body."""
        msg = email.parser.BytesParser(policy=email.policy.HTTP).parsebytes(
            b"Content-Type: " + self.headers.get("Content-Type", "").encode("latin-1") + b"\r\n\r\n" + body)
        for part in msg.iter_parts():
            if part.get_param("name", header="content-disposition") == name:
                return part.get_payload(decode=True)
        return b""

    def engines(self):
        out = ['<UpdateEngine><Product name="Synapse">']
        for n in files_of(os.path.join(self.server.dir, "Engine")):
            out.append('<Version engine=%s requiredProduct=%s><URL>%s</URL></Version>' % (
                quoteattr(file_version(os.path.join(self.server.dir, "Engine", n))),
                quoteattr(self.server.required), escape(self.base() + "/files/Engine/" + urllib.parse.quote(n))))
        out.append("</Product></UpdateEngine>")
        return "".join(out)

    def updates(self, client):
        have = {}
        for f in client.iter("File"):
            name = (f.text or "").strip().lower()
            have[(f.get("Location", ""), name)] = f.get("Version", "")
            have.setdefault(("", name), f.get("Version", ""))
        out = ["<Updates>"]
        for target in TARGETS:
            folder = os.path.join(self.server.dir, target)
            for n in files_of(folder):
                path = os.path.join(folder, n)
                version = file_version(path)
                theirs = have.get((target, n.lower()), have.get(("", n.lower())))
                if theirs is not None and vkey(theirs) >= vkey(version):
                    continue
                desc = base64.b64encode(("%s %s" % (n, version)).encode("utf-8")).decode("ascii")
                out.append('<Update op="Add" target=%s file=%s version=%s core=%s size="%d" description=%s>%s</Update>' % (
                    quoteattr(target), quoteattr(n), quoteattr(version), quoteattr("true" if target == "Bin" else "false"),
                    os.path.getsize(path), quoteattr(desc),
                    escape(self.base() + "/files/" + target + "/" + urllib.parse.quote(n))))
        out.append("</Updates>")
        return "".join(out)

    def log_message(self, fmt, *args):
        sys.stderr.write("%s\n" % (fmt % args))


def main():
    p = argparse.ArgumentParser(description="A stand-in for the update server.")
    p.add_argument("--port", type=int, default=8080)
    p.add_argument("--dir", default=".")
    p.add_argument("--required-product", default="1.0",
                   help="the lowest program version the engines of Engine/ ask for")
    a = p.parse_args()
    server = http.server.ThreadingHTTPServer(("127.0.0.1", a.port), Handler)
    server.dir = os.path.abspath(a.dir)
    server.required = a.required_product
    print("http://127.0.0.1:%d" % server.server_address[1], flush=True)
    server.serve_forever()


if __name__ == "__main__":
    main()
