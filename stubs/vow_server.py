#!/usr/bin/env python3
"""Stand-in for the VOW server, not the real one: a small HTTPS server on 127.0.0.1 that does the
work of every call the attachment helper makes, on attachments kept in a folder laid out
<entity>/<id>/<file name>, such as Valuations/42/report.docx.

    python3 stubs/vow_server.py PORT FOLDER TOKEN

It makes a self-signed certificate for localhost in FOLDER when there is none, has Mono trust it
for this user (cert-sync --user), and prints each call it serves."""
import os, re, ssl, subprocess, sys, uuid
from http.server import BaseHTTPRequestHandler, ThreadingHTTPServer
from urllib.parse import parse_qs, urlsplit

port, root, token = int(sys.argv[1]), os.path.abspath(sys.argv[2]), sys.argv[3]
locks = {}  # uuid -> the locked attachment's path in root


class Handler(BaseHTTPRequestHandler):
    def answer(self, status, note="", body=b""):
        print(self.command, urlsplit(self.path).path, status, note, flush=True)
        self.send_response(status)
        self.send_header("Content-Length", str(len(body)))
        self.end_headers()
        self.wfile.write(body)

    def do_GET(self):
        self.serve()

    def do_PUT(self):
        self.serve()

    def serve(self):
        url = urlsplit(self.path)
        query = parse_qs(url.query)
        body = self.rfile.read(int(self.headers.get("Content-Length", 0)))
        if query.get("token") != [token]:
            return self.answer(401, "wrong token")
        call = url.path.split("/")[3:]  # the parts after /api/attachment/
        if call in (["download"], ["helperlock"]):
            path = query.get("path", [""])[0]
            parts = path.split("/")
            if len(parts) != 3 or any(p in ("", ".", "..") for p in parts) or not os.path.isfile(os.path.join(root, path)):
                return self.answer(404, "no attachment " + path)
            if call == ["download"]:
                with open(os.path.join(root, path), "rb") as f:
                    return self.answer(200, "sent " + path, f.read())
            # A locked attachment keeps its uuid until it is unlocked.
            lock = next((u for u, p in locks.items() if p == path), None) or str(uuid.uuid4())
            locks[lock] = path
            return self.answer(200, "locked " + path + " as " + lock, lock.encode())
        if len(call) != 2 or call[0] not in locks:
            return self.answer(404, "no lock " + "/".join(call))
        if call[1] == "replace":
            boundary = re.search(r'boundary="?([^";]+)', self.headers.get("Content-Type", "")).group(1).encode()
            for part in body.split(b"--" + boundary):
                head, _, data = part.partition(b"\r\n\r\n")
                if re.search(rb'\bname="?file"?(;|\r\n|$)', head):
                    with open(os.path.join(root, locks[call[0]]), "wb") as f:
                        f.write(data[:-2])  # the CRLF before the next boundary is not the file's
                    return self.answer(200, "replaced " + locks[call[0]] + " with %d bytes" % (len(data) - 2))
            return self.answer(400, "no part named file")
        if call[1] == "helperunlock":
            return self.answer(200, "unlocked " + locks.pop(call[0]))
        self.answer(404)

    def log_message(self, *args):
        pass  # answer prints each call without its token


os.makedirs(root, exist_ok=True)
cert, key = os.path.join(root, ".localhost.pem"), os.path.join(root, ".localhost.key")
if not os.path.exists(cert):
    subprocess.run(["openssl", "req", "-x509", "-newkey", "rsa:2048", "-nodes", "-days", "3650", "-keyout", key, "-out", cert,
                    "-subj", "/CN=localhost", "-addext", "subjectAltName=DNS:localhost"], check=True, capture_output=True)
subprocess.run(["cert-sync", "--user", cert], check=True, capture_output=True)
context = ssl.SSLContext(ssl.PROTOCOL_TLS_SERVER)
context.load_cert_chain(cert, key)
server = ThreadingHTTPServer(("127.0.0.1", port), Handler)
server.socket = context.wrap_socket(server.socket, server_side=True)
print("VOW server stand-in on https://localhost:%d serving %s" % (port, root), flush=True)
server.serve_forever()
