"""Plain stand-in for the Quabera RFID reader device (NOT the device's firmware).

It is used to run the Quabera programs on machines without a reader: it answers
STX/ETX requests over TCP from a trace file and answers the "SCEM" UDP
discovery request on port 2362.

Usage: python3 reader_standin.py ADDRESS PORT TRACEFILE [--reader-type N] [--name NAME]

Trace file: one entry per line, REQUEST<TAB>ANSWER[<TAB>DELAY_MS].
A request listed several times is answered in turn; the last answer repeats.
An ANSWER starting with "SYN:" (e.g. "SYN:05") is answered as an error (SYN).
A request ending in a line break (SmartRead's "1095" + line + "\n") is looked up
without it.
"""

import argparse
import signal
import socketserver
import sys
import threading
import time

STX, ETX, ACK, SYN, ESC = "\x02", "\x03", "\x06", "\x16", "\x1b"
DISCOVERY_PORT = 2362


_print_lock = threading.Lock()


def log(*lines):
    """Print lines together (clients may be served at the same time)."""
    with _print_lock:
        print("\n".join(lines), flush=True)


def checksum(text):
    """XOR of all characters."""
    value = 0
    for ch in text:
        value ^= ord(ch)
    return chr(value)


def read_trace(path):
    """Return {REQUEST: [(answer, delay_ms), ...]} in file order."""
    entries = {}
    with open(path, encoding="utf-8") as f:
        for number, line in enumerate(f, 1):
            line = line.rstrip("\r\n")
            if not line.strip():
                continue
            cols = line.split("\t")
            if len(cols) < 2:
                sys.exit("%s:%d: expected REQUEST<TAB>ANSWER" % (path, number))
            delay = int(cols[2]) if len(cols) > 2 and cols[2].strip() else 0
            entries.setdefault(cols[0].upper(), []).append((cols[1], delay))
    return entries


class Trace:
    """Hands out the answers of the trace, one occurrence after the other."""

    def __init__(self, entries):
        self.entries = entries
        self.used = {}
        self.lock = threading.Lock()

    def next_answer(self, request):
        with self.lock:
            answers = self.entries.get(request)
            if not answers:
                return None
            index = self.used.get(request, 0)
            self.used[request] = index + 1
            return answers[min(index, len(answers) - 1)]


def build_reply(cmd, answer):
    """Frame the reply to CMD; answer None means "unknown request"."""
    if answer is None:
        reply = SYN + STX + cmd[:4] + "03" + ETX
    elif answer.startswith("SYN:"):
        reply = SYN + STX + cmd[:4] + answer[4:] + ETX
    else:
        reply = ACK + STX + answer + ETX
    return reply + checksum(reply)


class ReaderHandler(socketserver.BaseRequestHandler):
    """One TCP client: read STX CMD ETX CHK frames, answer each one."""

    def handle(self):
        client = "%s:%d" % self.client_address
        log("TCP %s connected" % client)
        frame = None          # None: outside a frame; else the chars so far
        want_checksum = False
        while True:
            data = self.request.recv(4096)
            if not data:
                break
            for ch in data.decode("latin-1"):
                if want_checksum:
                    want_checksum = False
                    self.answer(client, frame, ch)
                    frame = None
                elif frame is None:
                    if ch == STX:
                        frame = STX
                    # anything else outside a frame (e.g. ESC) is ignored
                else:
                    frame += ch
                    if ch == ETX:
                        want_checksum = True
        log("TCP %s closed" % client)

    def answer(self, client, frame, chk):
        cmd = frame[1:-1].upper().rstrip("\n")
        note = "" if checksum(frame) == chk else "  (bad checksum)"
        found = self.server.trace.next_answer(cmd)
        answer, delay = found if found else (None, 0)
        if delay:
            time.sleep(delay / 1000.0)
        reply = build_reply(cmd, answer)
        log("TCP %s > %s%s" % (client, cmd, note),
            "  < %s" % (answer if answer is not None else "SYN (unknown request)"))
        self.request.sendall(reply.encode("latin-1"))


class DiscoveryHandler(socketserver.BaseRequestHandler):
    """Answer the "SCEM" discovery request with the 32-byte reply."""

    def handle(self):
        data, sock = self.request
        if not data.startswith(b"SCEM"):
            return
        log("UDP %s:%d > discovery request" % self.client_address)
        sock.sendto(self.server.discovery_reply, self.client_address)


def discovery_reply(reader_type, name):
    mac = bytes([0x02, 0x51, 0x55, reader_type, 0x12, 0x34])
    reply = bytearray(32)
    reply[0:6] = mac
    reply[8:15] = name.encode("ascii")[:7].ljust(7, b" ")
    return bytes(reply)


class TCPServer(socketserver.ThreadingTCPServer):
    allow_reuse_address = True
    daemon_threads = True


class UDPServer(socketserver.UDPServer):
    allow_reuse_address = True


def main():
    parser = argparse.ArgumentParser(description=__doc__.splitlines()[0])
    parser.add_argument("address")
    parser.add_argument("port", type=int)
    parser.add_argument("tracefile")
    parser.add_argument("--reader-type", type=lambda s: int(s, 0), default=0x21,
                        help="reader type, byte 3 of the MAC (default 0x21 = SIL9300)")
    parser.add_argument("--name", default="SIL9300",
                        help="7-character name in the discovery reply")
    args = parser.parse_args()

    # SIGINT and SIGTERM end the stand-in (also when started in the background).
    signal.signal(signal.SIGINT, signal.default_int_handler)
    signal.signal(signal.SIGTERM, lambda *_: sys.exit(0))

    tcp = TCPServer((args.address, args.port), ReaderHandler)
    tcp.trace = Trace(read_trace(args.tracefile))
    udp = UDPServer((args.address, DISCOVERY_PORT), DiscoveryHandler)
    udp.discovery_reply = discovery_reply(args.reader_type, args.name)
    threading.Thread(target=udp.serve_forever, daemon=True).start()

    log("reader stand-in listening on TCP %s:%d and UDP %s:%d (trace %s)"
        % (args.address, args.port, args.address, DISCOVERY_PORT, args.tracefile))
    try:
        tcp.serve_forever()
    except KeyboardInterrupt:
        pass
    finally:
        tcp.server_close()
        udp.server_close()


if __name__ == "__main__":
    main()
