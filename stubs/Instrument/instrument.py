#!/usr/bin/python3
# Stand-in for the network services of a TALLALIN/GARRALIA2xx or GARRALIA340 instrument (tests and
# tries only). Runs inside the instrument's mount namespace (see ns.sh), so it sees the same device
# files as the instrument's sshd. On one address it serves:
#  - TCP 3491, the binary control protocol: frames 02 LEN_hi LEN_lo TYPE ... 03, reply type =
#    request type + 1, one reply frame per request, each written with a single send. The EEPROM
#    image, the DS2438 pages, the DS2431 ROM id and the temperature are kept here; a set time is
#    written to /var/lib/garralia/clock; a run command runs in the instrument's shell.
#    Type bytes that are not in the program's sources were picked among the unused ones (the same
#    values are in the program's DigitalMessages):
#      0x34/0x35 run-command request/ack, 0x36/0x37 run-command(text)/ack,
#      0x50/0x51 set time (uint32 Unix seconds, little-endian)/ack,
#      0x56/0x57 DS2438 read page/reply (8 bytes), 0x58/0x59 DS2438 write page (8 bytes)/ack.
#    A key (0x78) is stored in /home/<application>.key; one of the announced size and at least 120
#    bytes is taken (code 0), the key already installed is refused (code 3).
#  - TCP 3492, the JSON key service: {"upgradekey":"<key>"} -> {"":{"status","message","keyname"}};
#    refused while the instrument's application runs (it must be stopped first) and for the key
#    already installed.
#  - HTTP 80, cgi-bin/xmlservice.cgi (action=getversion reads /home/webservice.version).
import hashlib
import http.server
import json
import os
import shutil
import signal
import socket
import socketserver
import sqlite3
import struct
import subprocess
import sys
import threading

ADDR, FAMILY = sys.argv[1], sys.argv[2]  # FAMILY: 2xx or 340
APP = "garralia270app" if FAMILY == "2xx" else "garralia280"
LOCK = threading.Lock()

# ---- state ---------------------------------------------------------------------------------------
EEPROM = bytearray(512)
DS2438 = [bytearray(8) for _ in range(8)]
TEMPERATURE = 23.5 if FAMILY == "2xx" else 31.25
SEED = {"2xx": (270101, 100234, 0x1A2B3C4D, 3), "340": (340207, 200517, 0x2B3C4D5E, 5)}[FAMILY]


def put_be(addr, n, value):
    EEPROM[addr:addr + n] = value.to_bytes(n, "big")


def put_le(addr, n, value):
    EEPROM[addr:addr + n] = value.to_bytes(n, "little")


def init_eeprom():
    pcb, eq, serial, issue = SEED
    EEPROM[0], EEPROM[1] = 82, 1
    put_be(2, 4, pcb)
    put_be(6, 4, eq)
    put_be(10, 4, serial)
    put_be(14, 4, serial)
    EEPROM[18:22] = bytes([issue, 7, 4, 21])
    EEPROM[32] = 16
    put_le(33, 3, 42)
    put_le(36, 3, 51234)
    put_le(39, 3, 987)
    for base in (48, 303):
        EEPROM[base] = 17
        for i in range(14):
            EEPROM[base + 1 + 4 * i:base + 5 + 4 * i] = struct.pack("<f", 1.0 + i / 8.0)
        put_be(base + 57, 2, 0x0123)
        put_be(base + 59, 2, 0x0456)
    put_le(109, 4, 1600000000)
    put_le(113, 4, 1631536000)
    EEPROM[146] = 0x10 if FAMILY == "2xx" else 0x00  # key bit 20: web-service key
    EEPROM[287] = 17
    EEPROM[288:292] = struct.pack("<f", 0.75)
    DS2438[3][:] = struct.pack("<IBH", 4711, 2, 2600) + b"\x00"


def rom_id():
    """DS2431 ROM id, 8 bytes big-endian: CRC, 48-bit serial, family code 0x2D."""
    serial = int.from_bytes(EEPROM[10:14], "big")
    body = bytes([0x2D]) + serial.to_bytes(6, "little")
    crc = 0
    for b in body:
        for _ in range(8):
            mix = (crc ^ b) & 1
            crc >>= 1
            if mix:
                crc ^= 0x8C
            b >>= 1
    return bytes([crc]) + serial.to_bytes(6, "big") + bytes([0x2D])


def pids(name):
    out = subprocess.run(["pidof", name], capture_output=True, text=True).stdout.split()
    return [int(p) for p in out]


def installed_key():
    try:
        with open("/home/%s.key" % APP, "rb") as k:
            return k.read()
    except OSError:
        return None


def write_info():
    """The instrument's information file, from the EEPROM's device block."""
    pcb = int.from_bytes(EEPROM[2:6], "big")
    eq = int.from_bytes(EEPROM[6:10], "big")
    serial = int.from_bytes(rom_id(), "big") >> 8 & 0xFFFFFFFF
    # A 2xx writes its versions as whole numbers (the program reads them with int.TryParse); the
    # program takes a 340's firmware version from the dotted string.
    versions = ("2714", "41498", "17", "201803") if FAMILY == "2xx" else ("3.4.2", "4.14.98", "1.7", "2018.03")
    info = ("<Device><Information><InfoVersion Value=\"2\"/><FirmwareVersion Value=\"%s\"/>"
            "<KernelVersion Value=\"%s\"/><FpgaVersion Value=\"%s\"/><UBootVersion Value=\"%s\"/>"
            "<SerialNr Value=\"%d\"/><PcbIssue Value=\"%d\"/><PcbNr Value=\"%d\"/><EqNr Value=\"%d\"/>"
            "<BluetoothVersion Value=\"1.2\"/></Information>"
            % (versions + (serial, EEPROM[18], pcb, eq)))
    if FAMILY == "2xx":
        path = "/var/lock/garralia270appInfo.xml"
        info += "</Device>\n"
    else:
        path = "/var/garralia280info/sdtappInfo.xml"
        p = pids(APP)
        info += "<Apps><App name=\"garralia280\" process_id=\"%s\"/></Apps></Device>\n" % (p[0] if p else "")
    with open(path, "w") as f:
        f.write(info)


def init_files():
    os.makedirs("/var/lib/garralia", exist_ok=True)
    if FAMILY == "2xx":
        db = "/home/static.db"
    else:
        os.makedirs("/var/garralia280info/Log", exist_ok=True)
        with open("/var/garralia280info/Log/updatePackageVersion.log", "w") as f:
            f.write("GARRALIA340UpdatePackage#3.4.2")
        db = "/mnt/media/card/records/static.db"
    with open("/home/webservice.version", "w") as f:
        f.write("7\n")
    con = sqlite3.connect(db)
    con.executescript("CREATE TABLE DatabaseVersion (Version INTEGER);"
                      "INSERT INTO DatabaseVersion VALUES (12);"
                      "CREATE TABLE Measurements (Id INTEGER PRIMARY KEY, Taken TEXT, Value REAL);")
    con.commit()
    con.close()
    write_info()


# ---- TCP 3491 ------------------------------------------------------------------------------------
def ack(t, status=0):
    return bytes([2, 0, 6, t, status, 3])


def frame(t, payload):
    n = len(payload) + 5
    return bytes([2, n >> 8, n & 0xFF, t]) + payload + b"\x03"


def run_command(cmd):
    """Starts a shell command; 0 if it ended well or still runs after 80 ms."""
    try:
        p = subprocess.Popen(["/bin/sh", "-c", cmd], cwd="/root", stdin=subprocess.DEVNULL,
                             stdout=subprocess.DEVNULL, stderr=subprocess.DEVNULL)
    except OSError:
        return 1
    try:
        return 0 if p.wait(0.08) == 0 else 1
    except subprocess.TimeoutExpired:
        threading.Thread(target=p.wait, daemon=True).start()
        return 0


class Control(socketserver.BaseRequestHandler):
    def recv_exact(self, n):
        buf = b""
        while len(buf) < n:
            chunk = self.request.recv(n - len(buf))
            if not chunk:
                raise EOFError
            buf += chunk
        return buf

    def handle(self):
        self.request.setsockopt(socket.IPPROTO_TCP, socket.TCP_NODELAY, 1)
        conn = {}
        try:
            while True:
                head = self.recv_exact(3)
                if head[0] != 2:
                    return
                length = head[1] << 8 | head[2]
                if length < 5:
                    return
                f = head + self.recv_exact(length - 3)
                if f[-1] != 3:
                    return
                reply = self.answer(f, conn)
                if reply is not None:
                    self.request.sendall(reply)
        except (EOFError, OSError):
            pass

    def answer(self, f, conn):
        t, body = f[3], f[4:-1]
        if t == 0x36:  # runs outside the lock: it may wait up to 80 ms
            if conn.pop("armed", None) != 0x34:
                return ack(0x37, 1)
            return ack(0x37, run_command(body.decode("latin-1")))
        with LOCK:
            if t in (0x06, 0x30, 0x34, 0x60, 0x70):  # requests that open a two-step exchange
                conn["armed"] = t
                if t == 0x30:
                    return ack(0x31, 0 if pids(APP) else 1)
                return ack(t + 1)
            if t == 0x18:
                conn["src"] = body.decode("latin-1")
                return ack(0x19, 0 if conn.get("armed") == 0x06 else 1)
            if t == 0x16:
                conn["dst"] = body.decode("latin-1")
                return ack(0x17, 0 if conn.get("armed") == 0x06 else 1)
            if t == 0x20:
                if conn.get("armed") != 0x06 or "src" not in conn or "dst" not in conn:
                    return ack(0x21, 1)
                try:
                    shutil.copyfile(conn["src"], conn["dst"])
                    return ack(0x21, 0)
                except OSError as e:
                    return ack(0x21, (e.errno or 1) & 0xFF)
            if t == 0x32:
                if conn.pop("armed", None) != 0x30:
                    return ack(0x33, 1)
                found = pids(body.decode("latin-1"))
                for p in found:
                    os.kill(p, signal.SIGTERM)
                return ack(0x33, 0 if found else 1)
            if t == 0x50 and len(body) >= 4:
                with open("/var/lib/garralia/clock", "w") as c:
                    c.write("%d\n" % int.from_bytes(body[0:4], "little"))
                return ack(0x51)
            if t == 0x54:
                return frame(0x55, b"\x00" + struct.pack("<f", TEMPERATURE))
            if t == 0x62:
                addr, n = body[0] << 8 | body[1], body[2] << 8 | body[3]
                if conn.pop("armed", None) != 0x60 or addr + n > len(EEPROM):
                    return ack(0x63, 1)
                return frame(0x63, bytes(EEPROM[addr:addr + n]) + b"\x00")
            if t == 0x72:
                addr, n = body[0] << 8 | body[1], body[2] << 8 | body[3]
                data = body[4:-2]  # the data, then two zero bytes before ETX
                if conn.pop("armed", None) != 0x70 or n != len(data) or addr + n > len(EEPROM):
                    return ack(0x73, 1)
                EEPROM[addr:addr + n] = data
                if addr < 22:
                    write_info()
                return ack(0x73)
            if t == 0x74:
                return frame(0x75, b"\x00" + rom_id())
            if t == 0x76:
                conn["keylen"] = body[0] << 8 | body[1]
                return ack(0x77)
            if t == 0x78:
                if conn.pop("keylen", None) != len(f):
                    return frame(0x79, b"\x01Key size does not match the announced size")
                if len(body) < 120:
                    return frame(0x79, b"\x02Key too short")
                if installed_key() == bytes(body):
                    return frame(0x79, b"\x03Key already installed")
                with open("/home/%s.key" % APP, "wb") as k:
                    k.write(body)
                return frame(0x79, b"\x00Key accepted (%d bytes)" % len(body))
            if t == 0x56 and body and body[0] < 8:
                return frame(0x57, b"\x00" + bytes(DS2438[body[0]]))
            if t == 0x58 and len(body) == 9 and body[0] < 8:
                DS2438[body[0]][:] = body[1:9]
                return ack(0x59)
            return ack((t + 1) & 0xFF, 1)


# ---- TCP 3492 ------------------------------------------------------------------------------------
class KeyService(socketserver.BaseRequestHandler):
    def handle(self):
        self.request.settimeout(3)
        buf = b""
        req = None
        try:
            while req is None:
                chunk = self.request.recv(4096)
                if not chunk:
                    return
                buf += chunk
                try:
                    req = json.loads(buf.decode("latin-1"), strict=False)
                except ValueError:
                    pass
        except OSError:
            return
        key = req.get("upgradekey", "") if isinstance(req, dict) else ""
        if not key:
            ans = {"status": "3", "message": "No upgradekey in the request", "keyname": ""}
        elif pids(APP):
            ans = {"status": "1", "message": "%s is running: stop it before upgrading the key" % APP, "keyname": ""}
        elif len(key) < 120:
            ans = {"status": "2", "message": "Key too short", "keyname": ""}
        elif installed_key() == key.encode("latin-1"):
            ans = {"status": "4", "message": "Key already installed", "keyname": ""}
        else:
            name = "key-" + hashlib.sha1(key.encode("latin-1")).hexdigest()[:8]
            with open("/home/%s.key" % APP, "wb") as k:
                k.write(key.encode("latin-1"))
            ans = {"status": "0", "message": "Key upgraded", "keyname": name}
        try:
            self.request.sendall(json.dumps({"": ans}).encode())
            self.request.recv(1)  # the client reads, then disconnects
        except OSError:
            pass


# ---- HTTP 80 -------------------------------------------------------------------------------------
class Http(http.server.BaseHTTPRequestHandler):
    def do_GET(self):
        path, _, query = self.path.partition("?")
        if path != "/cgi-bin/xmlservice.cgi":
            self.send_error(404)
            return
        if query == "action=getversion":
            with open("/home/webservice.version") as f:
                body = "<envelope><body><version>%s</version></body></envelope>" % f.read().strip()
        elif query == "":
            body = "<envelope><body/></envelope>"
        else:
            self.send_error(400)
            return
        data = body.encode()
        self.send_response(200)
        self.send_header("Content-Type", "text/xml")
        self.send_header("Content-Length", str(len(data)))
        self.end_headers()
        self.wfile.write(data)

    def log_message(self, *args):
        pass


class Server(socketserver.ThreadingTCPServer):
    allow_reuse_address = True
    daemon_threads = True
    request_queue_size = 50


def main():
    init_eeprom()
    init_files()
    servers = [Server((ADDR, 3491), Control), Server((ADDR, 3492), KeyService)]
    servers.append(Server((ADDR, 80), Http))
    for s in servers[1:]:
        threading.Thread(target=s.serve_forever, daemon=True).start()
    signal.signal(signal.SIGTERM, lambda *a: sys.exit(0))
    servers[0].serve_forever()


if __name__ == "__main__":
    main()
