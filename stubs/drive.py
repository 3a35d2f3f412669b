#!/usr/bin/env python3
"""Stand-in for the Google Drive v3 REST API the server keeps files on (GoogleDriveService).

It keeps the files in memory with their metadata (name, mimeType, appProperties). Every call but
the view link needs "Authorization: Bearer <token>" (401 otherwise):
  POST   /upload/drive/v3/files?uploadType=multipart  multipart/related: JSON metadata, then the media
                                                      -> file resource {kind, id, name, mimeType, appProperties, webViewLink}
  GET    /drive/v3/files/{id}                         -> file resource (404 when unknown)
  GET    /drive/v3/files/{id}?alt=media              -> the file's bytes with its mimeType
  DELETE /drive/v3/files/{id}                         -> 204 (404 when unknown)
  GET    /file/d/{id}/view                            -> the file's bytes, opened inline (the webViewLink)
Usage: drive.py [port] [token]  (defaults 5094, local-drive-token)
"""
import json, sys, uuid, threading
from http.server import BaseHTTPRequestHandler, ThreadingHTTPServer
from urllib.parse import urlparse, parse_qs

files, lock = {}, threading.Lock()
port = int(sys.argv[1]) if len(sys.argv) > 1 else 5094
token = sys.argv[2] if len(sys.argv) > 2 else "local-drive-token"


def parse_related(content_type, body):
    boundary = content_type.split("boundary=", 1)[1].split(";")[0].strip().strip('"').encode()
    parts = []
    for part in body.split(b"--" + boundary)[1:-1]:
        head, _, data = part[2:].partition(b"\r\n\r\n")
        headers = dict(line.split(": ", 1) for line in head.decode().split("\r\n") if ": " in line)
        parts.append(({k.lower(): v for k, v in headers.items()}, data[:-2] if data.endswith(b"\r\n") else data))
    return parts


class Handler(BaseHTTPRequestHandler):
    def log_message(self, *args):
        pass

    def answer(self, status, body=None, content_type="application/json"):
        data = body if isinstance(body, bytes) else json.dumps(body).encode() if body is not None else b""
        self.send_response(status)
        if body is not None:
            self.send_header("Content-Type", content_type)
        self.send_header("Content-Length", str(len(data)))
        self.end_headers()
        self.wfile.write(data)

    def body(self):
        if self.headers.get("Transfer-Encoding", "").lower() != "chunked":
            return self.rfile.read(int(self.headers.get("Content-Length") or 0))
        body = b""
        while size := int(self.rfile.readline().split(b";")[0], 16):
            body += self.rfile.read(size)
            self.rfile.readline()
        self.rfile.readline()
        return body

    def parts(self):
        url = urlparse(self.path)
        parts = url.path.strip("/").split("/")
        if parts[:2] != ["file", "d"] and self.headers.get("Authorization") != f"Bearer {token}":
            self.answer(401, {"error": {"code": 401, "message": "Invalid Credentials"}})
            return None, None
        return parts, parse_qs(url.query)

    def do_GET(self):
        parts, query = self.parts()
        if parts is None:
            return
        with lock:
            if len(parts) == 4 and parts[:3] == ["drive", "v3", "files"] and parts[3] in files:
                file = files[parts[3]]
                if query.get("alt") == ["media"]:
                    return self.answer(200, file["content"], file["meta"]["mimeType"])
                return self.answer(200, file["meta"])
            if len(parts) == 4 and parts[:2] == ["file", "d"] and parts[2] in files:
                file = files[parts[2]]
                return self.answer(200, file["content"], file["meta"]["mimeType"])
        self.answer(404, {"error": {"code": 404, "message": "File not found"}})

    def do_POST(self):
        parts, _ = self.parts()
        if parts is None:
            return
        body = self.body()
        related = parse_related(self.headers["Content-Type"], body) if "multipart/related" in (self.headers.get("Content-Type") or "") else []
        if parts != ["upload", "drive", "v3", "files"] or len(related) != 2:
            return self.answer(400, {"error": {"code": 400, "message": "multipart upload of metadata and media expected"}})
        (_, meta), (media_headers, content) = related
        meta = json.loads(meta or b"{}")
        file_id = uuid.uuid4().hex
        resource = {"kind": "drive#file", "id": file_id, "name": meta.get("name", "untitled"),
                    "mimeType": meta.get("mimeType") or media_headers.get("content-type", "application/octet-stream"),
                    "appProperties": meta.get("appProperties", {}), "webViewLink": f"http://127.0.0.1:{port}/file/d/{file_id}/view"}
        with lock:
            files[file_id] = {"meta": resource, "content": content}
        self.answer(200, resource)

    def do_DELETE(self):
        parts, _ = self.parts()
        if parts is None:
            return
        with lock:
            if parts[:3] == ["drive", "v3", "files"] and len(parts) == 4 and files.pop(parts[3], None):
                return self.answer(204)
        self.answer(404, {"error": {"code": 404, "message": "File not found"}})


if __name__ == "__main__":
    ThreadingHTTPServer(("127.0.0.1", port), Handler).serve_forever()
