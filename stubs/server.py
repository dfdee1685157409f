#!/usr/bin/env python3
"""Stand-in for the update and telemetry servers, on a loopback port; the code reaches it through
the proxy setting. GET serves the file at the URL's path under CONTENT with the header ALURC: 0
(for NAME it sends a stored NAME.gz with Content-Encoding: gzip, and the code in a stored NAME.alurc
instead of 0), 404 where there is none. POST stores each body received in OUTPUT and answers
ALURC: 0. Each request's method, URL, SN and Alririo headers go to OUTPUT/NNNN.headers, a POST's
body to OUTPUT/NNNN.body.
Usage: server.py PORT CONTENT OUTPUT (port 0 takes a free one); prints "port N" when listening."""
import os
import sys
import threading
from http.server import BaseHTTPRequestHandler, ThreadingHTTPServer
from urllib.parse import unquote, urlsplit

port, content, output = int(sys.argv[1]), sys.argv[2], sys.argv[3]
os.makedirs(output, exist_ok=True)
lock = threading.Lock()


class Handler(BaseHTTPRequestHandler):
    protocol_version = "HTTP/1.1"

    def record(self, body=None):
        with lock:
            name = os.path.join(output, "%04d" % (len([f for f in os.listdir(output) if f.endswith(".headers")]) + 1))
            with open(name + ".headers", "w") as f:
                f.write("%s %s\nSN: %s\nAlririo: %s\n" % (self.command, self.path, self.headers.get("SN", ""), self.headers.get("Alririo", "")))
            if body is not None:
                with open(name + ".body", "wb") as f:
                    f.write(body)

    def answer(self, status, body=b"", headers=()):
        self.send_response(status)
        for name, value in headers:
            self.send_header(name, value)
        self.send_header("Content-Length", str(len(body)))
        self.end_headers()
        self.wfile.write(body)

    def do_GET(self):
        self.record()
        path = os.path.join(content, unquote(urlsplit(self.path).path).lstrip("/"))
        headers = [("ALURC", "0")]
        if os.path.isfile(path + ".alurc"):
            with open(path + ".alurc") as f:
                headers = [("ALURC", f.read().strip())]
        if os.path.isfile(path + ".gz"):
            path += ".gz"
            headers.append(("Content-Encoding", "gzip"))
        if not os.path.isfile(path):
            self.answer(404)
            return
        with open(path, "rb") as f:
            self.answer(200, f.read(), headers)

    def do_POST(self):
        self.record(self.rfile.read(int(self.headers.get("Content-Length", 0))))
        self.answer(200, headers=[("ALURC", "0")])


server = ThreadingHTTPServer(("127.0.0.1", port), Handler)
print("port %d" % server.server_address[1], flush=True)
server.serve_forever()
