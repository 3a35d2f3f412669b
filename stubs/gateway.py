#!/usr/bin/env python3
"""Stand-in for the WhatsApp messaging gateway the server sends messages through.

It keeps sender instances (each with a QR code to link a phone and a link state) and every message
it was asked to send, and lists them, so a run can read what went out. JSON over HTTP:
  POST   /instances                 {"name"}            -> instance (state "pending", a fresh qr)
  GET    /instances/{id}                                -> instance
  POST   /instances/{id}/qr                             -> instance with a new qr
  POST   /instances/{id}/scan       {"phone"}           -> instance linked ("connected"), as a phone scanning the qr
  POST   /instances/{id}/logout                         -> instance unlinked ("disconnected")
  POST   /messages                  {"instanceId"?, "to", "text"} -> message; 400 without "to" or "text",
                                                           409 when the instance is not connected
  GET    /messages[?to=...]                             -> every message sent, oldest first
Usage: gateway.py [port]  (default 5091)
"""
import json, sys, uuid, threading
from datetime import datetime, timezone
from http.server import BaseHTTPRequestHandler, ThreadingHTTPServer
from urllib.parse import urlparse, parse_qs

instances, messages, lock = {}, [], threading.Lock()


def new_qr(instance_id):
    return f"qr:{instance_id}:{uuid.uuid4().hex}"


class Handler(BaseHTTPRequestHandler):
    def log_message(self, *args):
        pass

    def answer(self, status, body):
        data = json.dumps(body).encode()
        self.send_response(status)
        self.send_header("Content-Type", "application/json")
        self.send_header("Content-Length", str(len(data)))
        self.end_headers()
        self.wfile.write(data)

    def body(self):
        length = int(self.headers.get("Content-Length") or 0)
        return json.loads(self.rfile.read(length) or b"{}") if length else {}

    def do_GET(self):
        url = urlparse(self.path)
        parts = url.path.strip("/").split("/")
        with lock:
            if parts == ["messages"]:
                to = parse_qs(url.query).get("to", [None])[0]
                return self.answer(200, [m for m in messages if to is None or m["to"] == to])
            if len(parts) == 2 and parts[0] == "instances" and parts[1] in instances:
                return self.answer(200, instances[parts[1]])
        self.answer(404, {"error": "not found"})

    def do_POST(self):
        parts = urlparse(self.path).path.strip("/").split("/")
        body = self.body()
        with lock:
            if parts == ["instances"]:
                instance_id = uuid.uuid4().hex[:12]
                instances[instance_id] = {"instanceId": instance_id, "name": body.get("name"), "state": "pending", "qr": new_qr(instance_id), "phone": None}
                return self.answer(200, instances[instance_id])
            if parts == ["messages"]:
                if not body.get("to") or not body.get("text"):
                    return self.answer(400, {"error": "to and text are required"})
                instance = instances.get(body.get("instanceId") or "")
                if body.get("instanceId") and (instance is None or instance["state"] != "connected"):
                    return self.answer(409, {"error": "instance is not connected"})
                message = {"messageId": uuid.uuid4().hex, "instanceId": body.get("instanceId"), "to": body["to"], "text": body["text"],
                           "status": "sent", "sentAt": datetime.now(timezone.utc).isoformat()}
                messages.append(message)
                return self.answer(200, message)
            if len(parts) == 3 and parts[0] == "instances" and parts[1] in instances:
                instance = instances[parts[1]]
                if parts[2] == "qr":
                    instance.update(qr=new_qr(parts[1]), state="pending" if instance["state"] != "connected" else "connected")
                elif parts[2] == "scan":
                    instance.update(state="connected", phone=body.get("phone"), qr=None)
                elif parts[2] == "logout":
                    instance.update(state="disconnected", phone=None)
                else:
                    return self.answer(404, {"error": "not found"})
                return self.answer(200, instance)
        self.answer(404, {"error": "not found"})


if __name__ == "__main__":
    ThreadingHTTPServer.request_queue_size = 64
    ThreadingHTTPServer(("127.0.0.1", int(sys.argv[1]) if len(sys.argv) > 1 else 5091), Handler).serve_forever()
