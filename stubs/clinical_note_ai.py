#!/usr/bin/env python3
"""Stand-in for the AI service that ClinicalNoteAiParser sends clinical notes to.

It builds its answer from the note it receives: labelled parts ("Complaint:"/"C/O:",
"Diagnosis:"/"Dx:", "Treatment:"/"Plan:"/"Rx:", any case) go to their field, the rest to "note".
JSON over HTTP:
  POST /parse  {"note"}  -> {"complaint", "diagnosis", "treatment", "note"} (null when absent);
                            400 {"error"} when the note is empty
  GET  /                 -> 200, to tell it is up
Usage: clinical_note_ai.py [port]  (default 5097)
"""
import json, re, sys
from http.server import BaseHTTPRequestHandler, ThreadingHTTPServer

FIELDS = {"complaint": "complaint", "c/o": "complaint", "diagnosis": "diagnosis", "dx": "diagnosis",
          "treatment": "treatment", "plan": "treatment", "rx": "treatment"}
LABEL = re.compile(r"\b(complaint|c/o|diagnosis|dx|treatment|plan|rx)\s*:", re.I)
TRIM = " \t\r\n.;,"


def parse(note):
    parts = LABEL.split(note)
    texts = {"complaint": [], "diagnosis": [], "treatment": [], "note": [parts[0]]}
    for label, text in zip(parts[1::2], parts[2::2]):
        texts[FIELDS[label.lower()]].append(text)
    return {field: "; ".join(t.strip(TRIM) for t in items if t.strip(TRIM)) or None for field, items in texts.items()}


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

    def do_GET(self):
        self.answer(200, {"status": "up"})

    def do_POST(self):
        if self.path.rstrip("/") != "/parse":
            return self.answer(404, {"error": "not found"})
        try:
            note = json.loads(self.rfile.read(int(self.headers.get("Content-Length") or 0))).get("note")
        except (ValueError, AttributeError):
            note = None
        if not isinstance(note, str) or not note.strip():
            return self.answer(400, {"error": "The clinical note is empty"})
        self.answer(200, parse(note))


if __name__ == "__main__":
    ThreadingHTTPServer.request_queue_size = 64
    ThreadingHTTPServer(("127.0.0.1", int(sys.argv[1]) if len(sys.argv) > 1 else 5097), Handler).serve_forever()
