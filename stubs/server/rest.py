# Stand-in for the voice-mail server's REST interface: HTTPS with basic auth checked against the database login.
import base64, json, os, ssl, subprocess, sys
from http.server import BaseHTTPRequestHandler, ThreadingHTTPServer
from urllib.parse import parse_qs, unquote, urlsplit

RUN = sys.argv[1]
DATA = os.environ.get("STANDIN_DATA", os.path.join(RUN, "data"))
PGPORT = os.environ.get("PGPORT", "20532")


def login_ok(header):
    try:
        login, pw = base64.b64decode(header.split(" ", 1)[1]).decode().split(":", 1)
    except Exception:
        return False
    env = dict(os.environ, PGPASSWORD=pw, PGCONNECT_TIMEOUT="5")
    args = ["psql", "-X", "-h", "127.0.0.1", "-p", PGPORT, "-U", login, "-d", "unitydirdb", "-c", "SELECT 1"]
    return subprocess.run(args, env=env, stdin=subprocess.DEVNULL, capture_output=True).returncode == 0


class Handler(BaseHTTPRequestHandler):
    def send(self, code, body, ctype="application/json"):
        self.send_response(code)
        self.send_header("Content-Type", ctype)
        self.send_header("Content-Length", str(len(body)))
        self.end_headers()
        self.wfile.write(body)

    def send_file(self, path, ctype):
        if not os.path.isfile(path):
            return self.send(404, b'{"errors":{"message":"not found"}}')
        with open(path, "rb") as f:
            self.send(200, f.read(), ctype)

    def do_GET(self):
        if not login_ok(self.headers.get("Authorization", "")):
            self.send_response(401)
            self.send_header("WWW-Authenticate", 'Basic realm="vmrest"')
            self.send_header("Content-Length", "0")
            return self.end_headers()
        url = urlsplit(self.path)
        parts = [unquote(p) for p in url.path.strip("/").split("/")]
        query = parse_qs(url.query)
        if parts[:1] != ["vmrest"]:
            return self.send(404, b"")
        parts = parts[1:]
        if parts == ["version"]:
            return self.send(200, json.dumps({"name": "stand-in"}).encode())
        if parts == ["key"]:
            with open(os.path.join(DATA, "key")) as f:
                return self.send(200, json.dumps({"key": f.read().strip()}).encode())
        if len(parts) == 2 and parts[0] == "voicefiles":
            return self.send_file(os.path.join(DATA, "voicefiles", os.path.basename(parts[1])), "audio/wav")
        if parts == ["messages"]:
            # A user's messages: data/messages/<user>/<message id>/message.json with its attachments 0.*, 1.*, ...
            folder = os.path.join(DATA, "messages", os.path.basename(query.get("userobjectid", [""])[0]))
            listed = []
            for message in sorted(os.listdir(folder)) if os.path.isdir(folder) else []:
                with open(os.path.join(folder, message, "message.json")) as f:
                    detail = json.load(f)
                files = os.listdir(os.path.join(folder, message))
                detail.update(MessageObjectId=message, AttachmentCount=sum(n.split(".")[0].isdigit() for n in files))
                listed.append(detail)
            return self.send(200, json.dumps({"Message": listed}).encode())
        if len(parts) == 4 and parts[0] == "messages" and parts[2] == "attachments":
            user = os.path.basename(query.get("userobjectid", [""])[0])
            folder = os.path.join(DATA, "messages", user, os.path.basename(parts[1].split(":")[-1]))
            names = sorted(n for n in os.listdir(folder) if n.split(".")[0] == parts[3]) if user and os.path.isdir(folder) else []
            ctype = "audio/wav" if names and names[0].lower().endswith(".wav") else "text/plain"
            return self.send_file(os.path.join(folder, names[0]) if names else "", ctype)
        self.send(404, b'{"errors":{"message":"not found"}}')


server = ThreadingHTTPServer(("127.0.0.1", 8443), Handler)
context = ssl.SSLContext(ssl.PROTOCOL_TLS_SERVER)
context.minimum_version = ssl.TLSVersion.TLSv1  # the program can force TLS 1.0
context.set_ciphers("DEFAULT:@SECLEVEL=0")
context.load_cert_chain(os.path.join(RUN, "rest.crt"), os.path.join(RUN, "rest.key"))
server.socket = context.wrap_socket(server.socket, server_side=True)
server.serve_forever()
