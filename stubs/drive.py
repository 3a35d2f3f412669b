#!/usr/bin/env python3
"""Stand-in for the Google Drive v3 REST API that GoogleDriveService keeps files on.

Files live in memory with their metadata. Every call but the view link needs
"Authorization: Bearer <token>" (401 otherwise); an unknown id answers 404.
  POST   /upload/drive/v3/files?uploadType=multipart  multipart/related: JSON metadata, then the media
                                                      -> {kind, id, name, mimeType, appProperties, webViewLink}
  GET    /drive/v3/files/{id}                         -> that metadata
  GET    /drive/v3/files/{id}?alt=media              -> the file's bytes
  DELETE /drive/v3/files/{id}                         -> 204
  GET    /file/d/{id}/view                            -> the file's bytes (the webViewLink)
Usage: drive.py [port] [token]  (defaults 5094, local-drive-token)
"""
import json, sys, uuid, threading
from http.server import BaseHTTPRequestHandler, ThreadingHTTPServer
from urllib.parse import urlparse, parse_qs

files, lock = {}, threading.Lock()
port = int(sys.argv[1]) if len(sys.argv) > 1 else 5094
token = sys.argv[2] if len(sys.argv) > 2 else "local-drive-token"


class Handler(BaseHTTPRequestHandler):
    def log_message(self, *args):
        pass

    def answer(self, status, body=b"", content_type="application/json"):
        data = body if isinstance(body, bytes) else json.dumps(body).encode()
        self.send_response(status)
        self.send_header("Content-Type", content_type)
        self.send_header("Content-Length", str(len(data)))
        self.end_headers()
        self.wfile.write(data)

    def route(self):
        url = urlparse(self.path)
        parts = url.path.strip("/").split("/")
        if parts[:2] != ["file", "d"] and self.headers.get("Authorization") != f"Bearer {token}":
            self.answer(401, {"error": {"code": 401, "message": "Invalid Credentials"}})
            return None, None, None
        file_id = parts[3] if parts[:3] == ["drive", "v3", "files"] and len(parts) == 4 else parts[2] if parts[:2] == ["file", "d"] and len(parts) == 4 else None
        return parts, parse_qs(url.query), file_id

    def body(self):
        if self.headers.get("Transfer-Encoding", "").lower() != "chunked":
            return self.rfile.read(int(self.headers.get("Content-Length") or 0))
        body = b""
        while size := int(self.rfile.readline().split(b";")[0], 16):
            body += self.rfile.read(size)
            self.rfile.readline()
        self.rfile.readline()
        return body

    def do_GET(self):
        parts, query, file_id = self.route()
        with lock:
            file = files.get(file_id)
        if parts is None:
            return
        if file is None:
            return self.answer(404, {"error": {"code": 404, "message": "File not found"}})
        if parts[0] == "file" or query.get("alt") == ["media"]:
            return self.answer(200, file["content"], file["meta"]["mimeType"])
        self.answer(200, file["meta"])

    def do_DELETE(self):
        parts, _, file_id = self.route()
        with lock:
            found = parts is not None and parts[0] == "drive" and files.pop(file_id, None) is not None
        if parts is not None:
            self.answer(204) if found else self.answer(404, {"error": {"code": 404, "message": "File not found"}})

    def do_POST(self):
        parts, _, _ = self.route()
        if parts is None:
            return
        content_type, body = self.headers.get("Content-Type") or "", self.body()
        related = []
        if parts == ["upload", "drive", "v3", "files"] and content_type.startswith("multipart/related"):
            boundary = content_type.split("boundary=", 1)[1].split(";")[0].strip().strip('"').encode()
            for part in body.split(b"--" + boundary)[1:-1]:
                head, _, data = part[2:].partition(b"\r\n\r\n")
                headers = dict(line.lower().split(": ", 1) for line in head.decode().split("\r\n") if ": " in line)
                related.append((headers, data[:-2] if data.endswith(b"\r\n") else data))
        if len(related) != 2:
            return self.answer(400, {"error": {"code": 400, "message": "multipart upload of metadata and media expected"}})
        meta, file_id = json.loads(related[0][1] or b"{}"), uuid.uuid4().hex
        resource = {"kind": "drive#file", "id": file_id, "name": meta.get("name", "untitled"),
                    "mimeType": meta.get("mimeType") or related[1][0].get("content-type", "application/octet-stream"),
                    "appProperties": meta.get("appProperties", {}), "webViewLink": f"http://127.0.0.1:{port}/file/d/{file_id}/view"}
        with lock:
            files[file_id] = {"meta": resource, "content": related[1][1]}
        self.answer(200, resource)


if __name__ == "__main__":
    ThreadingHTTPServer.request_queue_size = 64
    ThreadingHTTPServer(("127.0.0.1", port), Handler).serve_forever()
