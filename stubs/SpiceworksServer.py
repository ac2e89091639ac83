#!/usr/bin/env python3
"""Stand-in for a Spiceworks server, answering what src/Integration/SpiceworksServer.cs asks.
python3 stubs/SpiceworksServer.py PORT DATAFILE (PORT 0: a free one) prints "Listening on
127.0.0.1:PORT", then answers GET /groups ([{"id": 1, "name": "Servers"}, ...]) and
GET /groups/ID/computers ([{"name": "SRV1"}, ...]) with basic authentication, from DATAFILE, read
on every request: {"user": "admin", "password": "secret",
"groups": [{"id": 1, "name": "Servers", "computers": ["SRV1", "SRV2"]}, ...]}
Another user or password gets 401, anything else 404.
"""
import base64
import json
import sys
from http.server import BaseHTTPRequestHandler, HTTPServer


class Handler(BaseHTTPRequestHandler):
    def do_GET(self):
        with open(sys.argv[2]) as file:
            data = json.load(file)
        login = base64.b64encode("{}:{}".format(data["user"], data["password"]).encode()).decode()
        groups = {"/groups/{}/computers".format(group["id"]): group for group in data["groups"]}
        if self.headers.get("Authorization") != "Basic " + login:
            self.answer(401, "Unauthorized")
        elif self.path == "/groups":
            self.answer(200, [{"id": group["id"], "name": group["name"]} for group in data["groups"]])
        elif self.path in groups:
            self.answer(200, [{"name": name} for name in groups[self.path]["computers"]])
        else:
            self.answer(404, "Not found")

    def answer(self, status, body):
        text = json.dumps(body).encode()
        self.send_response(status)
        self.send_header("Content-Type", "application/json")
        self.send_header("Content-Length", str(len(text)))
        self.end_headers()
        self.wfile.write(text)


server = HTTPServer(("127.0.0.1", int(sys.argv[1])), Handler)
print("Listening on 127.0.0.1:{}".format(server.server_port), flush=True)
server.serve_forever()
