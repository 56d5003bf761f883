#!/usr/bin/python3
# Lab stand-in for a TechNode unit's telnet console: a small TCP server that greets the client,
# drops telnet option negotiation (IAC sequences), answers each line it receives and logs each
# connection to stdout.
# Usage: telnet_peer.py ADDRESS PORT [NAME]
import socketserver
import sys

IAC = 255


class ConsoleHandler(socketserver.BaseRequestHandler):
    def handle(self):
        print("connection from %s:%d" % self.client_address, flush=True)
        self.request.sendall(("%s console\r\n> " % NAME).encode("ascii"))
        line = bytearray()
        skip = 0
        while True:
            data = self.request.recv(1024)
            if not data:
                return
            for byte in data:
                if skip:
                    skip -= 1
                elif byte == IAC:
                    skip = 2
                elif byte in (10, 13):
                    if line:
                        self.request.sendall(b"\r\n" + line.upper() + b": OK\r\n> ")
                        line = bytearray()
                else:
                    line.append(byte)


class Server(socketserver.ThreadingTCPServer):
    allow_reuse_address = True
    daemon_threads = True


if __name__ == "__main__":
    NAME = sys.argv[3] if len(sys.argv) > 3 else "TechNode"
    with Server((sys.argv[1], int(sys.argv[2])), ConsoleHandler) as server:
        server.serve_forever()
