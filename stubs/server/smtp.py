# Stand-in for an SMTP server: accepts every message and saves it as a file in the folder given.
import os, socketserver, sys, time, uuid

FOLDER = sys.argv[1]


class Handler(socketserver.StreamRequestHandler):
    def reply(self, text):
        self.wfile.write((text + "\r\n").encode())

    def handle(self):
        self.reply("220 127.0.0.1 stand-in SMTP")
        sender, recipients = "", []
        for raw in self.rfile:
            line = raw.decode(errors="replace").rstrip("\r\n")
            verb = line[:4].upper()
            if verb in ("EHLO", "HELO"):
                self.reply("250 127.0.0.1")
            elif verb == "MAIL":
                sender, recipients = line[10:].strip(), []
                self.reply("250 OK")
            elif verb == "RCPT":
                recipients.append(line[8:].strip())
                self.reply("250 OK")
            elif verb == "DATA":
                self.reply("354 End data with <CR><LF>.<CR><LF>")
                body = []
                for raw in self.rfile:
                    if raw in (b".\r\n", b".\n"):
                        break
                    body.append(raw[1:] if raw.startswith(b"..") else raw)
                name = os.path.join(FOLDER, "%d-%s.eml" % (time.time() * 1000, uuid.uuid4().hex[:8]))
                with open(name, "wb") as f:
                    f.write(("X-Stand-In-From: %s\r\nX-Stand-In-To: %s\r\n" % (sender, ",".join(recipients))).encode())
                    f.writelines(body)
                self.reply("250 OK saved")
            elif verb == "QUIT":
                self.reply("221 Bye")
                return
            elif verb in ("RSET", "NOOP"):
                self.reply("250 OK")
            else:
                self.reply("502 Command not implemented")


socketserver.ThreadingTCPServer.allow_reuse_address = True
socketserver.ThreadingTCPServer(("127.0.0.1", 25), Handler).serve_forever()
