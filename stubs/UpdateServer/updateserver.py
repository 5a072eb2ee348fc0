#!/usr/bin/env python3
# Stand-in for the vendor's update server (InstallationController.InternalUpdateServerUrl): POST .../GetUpdateEntries/
# answers the updates of <folder>/updates.txt for the products asked, GET /files/<File> serves the update files.
import argparse
import json
import os
import zlib
from http.server import BaseHTTPRequestHandler, ThreadingHTTPServer
from urllib.parse import parse_qs, unquote, urlsplit


def read_updates(folder):
    with open(os.path.join(folder, "updates.txt"), encoding="utf-8") as lines:
        return [line.rstrip("\r\n").split(";") for line in lines if line.strip() and not line.startswith("#")]


class Handler(BaseHTTPRequestHandler):
    def do_POST(self):
        url = urlsplit(self.path)
        self.rfile.read(int(self.headers.get("Content-Length") or 0))
        if not url.path.rstrip("/").endswith("/GetUpdateEntries"):
            self.send_error(404)
            return
        products = {values[0].lower() for key, values in parse_qs(url.query).items() if key.startswith("Product[")}
        entries = []
        for update_id, product, version, name, mode, priority, file_name, required in read_updates(self.server.folder):
            if product.lower() not in products:
                continue
            with open(os.path.join(self.server.folder, file_name), "rb") as update_file:
                data = update_file.read()
            entries.append({
                "ID": int(update_id),
                "Product": product,
                "Version": version,
                "Bezeichnung": name,
                "URL": "http://127.0.0.1:%d/files/%s" % (self.server.server_address[1], file_name),
                "URL2": None,
                "Größe": len(data),
                "CRC": (zlib.crc32(data) ^ 0x80000000) - 0x80000000,
                "UpdateMode": int(mode),
                "Priorität": int(priority),
                "Required": [int(required_id) for required_id in required.split(",")] if required.strip() else None,
            })
        self.send_body(json.dumps(entries, ensure_ascii=False).encode("utf-8"), "application/json; charset=utf-8")

    def do_GET(self):
        url = urlsplit(self.path)
        path = os.path.join(self.server.folder, unquote(url.path[len("/files/"):]))
        if not url.path.startswith("/files/") or not os.path.isfile(path):
            self.send_error(404)
            return
        with open(path, "rb") as update_file:
            self.send_body(update_file.read(), "application/octet-stream")

    def send_body(self, body, content_type):
        self.send_response(200)
        self.send_header("Content-Type", content_type)
        self.send_header("Content-Length", str(len(body)))
        self.end_headers()
        self.wfile.write(body)


def main():
    parser = argparse.ArgumentParser()
    parser.add_argument("--port", type=int, default=6070)
    parser.add_argument("--folder", default=os.path.join(os.path.dirname(os.path.abspath(__file__)), "files"))
    args = parser.parse_args()
    server = ThreadingHTTPServer(("127.0.0.1", args.port), Handler)
    server.folder = args.folder
    server.serve_forever()


if __name__ == "__main__":
    main()
