#!/usr/bin/env python3
# Stand-in for the Checker (the sensor device on a serial port, 9600 8N1) that the program
# detects, reads, measures and flashes. It sits on the device end of socat's pty
# pair and answers from its own state, kept in STATE as key=value lines: a test writes the keys
# it needs (missing keys take the defaults below) and reads the file back after a job.
#   present  0: answers nothing (no Checker on the port)
#   app      0: only the bootloader runs ("1" answers BOOTLOADER, binary frames get no answer)
#   major minor build  firmware version (0xBE, 0xBF, 0x02)
#   bootloader  an old bootloader (1) refuses a firmware image until bootloader.bin came (2)
#   uid      16 bytes, hex, answered to 0x01; empty: an old sensor, which does not know the
#            unique-id command and answers "1" with SUCCESS
#   eeprom / ext_eeprom  256 bytes each, hex (0x12 selects which one)
#   rms period comp0..comp15  measurement values; comp = compensation per gain index (RAM),
#            saved0..saved15 what 0xBC stored and 0xBD loads back
# A flash: "boot" -> ACK, then files in blocks (2-byte little-endian length, ACK, data, ACK;
# length 0 ends a file, answered with ACK). A file starting "FIRMWARE x.y.z" is the new
# firmware: afterwards the device runs it and reports x.y.z; "BOOTLOADER n" sets the bootloader.
import os, select, struct, sys, termios, tty

DIR = sys.argv[1]
STATE = os.path.join(DIR, 'state')
UID = '0123456789ABCDEF0123456789ABCDEF'


def default_eeprom():
    e = bytearray(256)
    e[0x01:0x09] = struct.pack('<q', 123456)   # equipment number (new layout)
    e[0x10:0x14] = struct.pack('<i', 4711)     # PCB number
    e[0x20] = 2                                # issue
    e[0x30] = 1                                # device type
    e[0x40:0x43] = bytes([21, 6, 15])          # calibration date
    e[0x50:0x53] = bytes([7, 21, 5])           # batch number, year, month
    return e


def defaults():
    d = {'present': '1', 'app': '1', 'major': '3', 'minor': '2', 'build': '500', 'bootloader': '2',
         'uid': UID, 'eeprom': default_eeprom().hex().upper(), 'ext_eeprom': '00' * 256,
         'rms': '1.25', 'period': '1000'}
    for i in range(16):
        d['comp%d' % i] = d['saved%d' % i] = '1.0'
    return d


st, stamp, ext = {}, None, False


def load():
    global st, stamp
    d = defaults()
    try:
        with open(STATE) as f:
            for line in f:
                k, _, v = line.strip().partition('=')
                if k:
                    d[k] = v
    except FileNotFoundError:
        pass
    for k in ('eeprom', 'ext_eeprom'):
        d[k] = d[k].ljust(512, '0')
    st = d
    save()


def save():
    global stamp
    with open(STATE + '.tmp', 'w') as f:
        f.write(''.join('%s=%s\n' % kv for kv in st.items()))
    os.replace(STATE + '.tmp', STATE)
    stamp = os.stat(STATE).st_mtime_ns


def reload_if_changed():
    try:
        if os.stat(STATE).st_mtime_ns != stamp:
            load()
    except FileNotFoundError:
        load()


dev = os.open(os.path.join(DIR, 'ttyDEVICE'), os.O_RDWR | os.O_NOCTTY)
tty.setraw(dev)
# Holding the program's end open too keeps socat's pty alive while the program closes and
# reopens the port on every poll.
hold = os.open(sys.argv[2], os.O_RDWR | os.O_NOCTTY)


def get(n, timeout):
    """n bytes, or None when they do not all come within timeout seconds (None: wait forever)."""
    buf = b''
    while len(buf) < n:
        if not select.select([dev], [], [], timeout)[0]:
            return None
        buf += os.read(dev, n - len(buf))
    return buf


def send(b):
    os.write(dev, b)


def frame(cmd, payload):
    ck = sum(payload) & 0xFFFF
    send(bytes([0xAA, cmd, len(payload), ck >> 8, ck & 0xFF]) + bytes(payload))


def eeprom_key():
    return 'ext_eeprom' if ext else 'eeprom'


def command(cmd, p):
    global ext
    if cmd == 0x01 and st['uid']:
        frame(cmd, bytes.fromhex(st['uid']))
    elif cmd == 0x02:
        frame(cmd, struct.pack('>i', int(st['build'])))
    elif cmd in (0xBE, 0xBF):
        frame(cmd, [int(st['major' if cmd == 0xBE else 'minor'])])
    elif cmd == 0x10:
        length, addr = p[0], p[1]
        frame(cmd, bytes([length, addr]) + bytes.fromhex(st[eeprom_key()])[addr:addr + length])
    elif cmd == 0x11:
        length, addr = p[0], p[1]
        e = bytearray.fromhex(st[eeprom_key()])
        e[addr:addr + length] = p[2:2 + length]
        st[eeprom_key()] = e.hex().upper()
        save()
    elif cmd == 0x12:
        ext = p[0] == 1
        frame(cmd, p)
    elif cmd == 0xB2:
        frame(cmd, struct.pack('<f', float(st['rms'])))
    elif cmd == 0xB8:
        frame(cmd, struct.pack('>i', int(st['period'])))
    elif cmd == 0xB9:
        st['period'] = str(struct.unpack('>i', p[:4])[0])
        save()
        frame(cmd, p)
    elif cmd == 0xBA:
        st['comp%d' % p[0]] = repr(struct.unpack('<f', p[1:5])[0])
        save()
        frame(cmd, p)
    elif cmd == 0xBB:
        frame(cmd, bytes([p[0]]) + struct.pack('<f', float(st.get('comp%d' % p[0], '1.0'))))
    elif cmd in (0xBC, 0xBD):
        for i in range(16):
            src, dst = ('comp', 'saved') if cmd == 0xBC else ('saved', 'comp')
            st[dst + str(i)] = st[src + str(i)]
        save()
        frame(cmd, p)
    elif cmd != 0x01:
        frame(cmd, p)   # 0x45 debug mode, 0xB4/0xB5 start/stop, 0xB7 amplification: echoed


def boot():
    """The bootloader: takes files in ACKed blocks until a firmware image came or the host stops."""
    send(b'ACK')
    image = b''
    while True:
        n = get(2, 2.0)
        if n is None:
            return
        n = n[0] | n[1] << 8
        if n == 0:
            head = image.split(b'\n', 1)[0].split()
            if head[:1] == [b'FIRMWARE']:
                st['major'], st['minor'], st['build'] = head[1].decode().split('.')
                st['app'] = '1'
                save()
                return
            if head[:1] == [b'BOOTLOADER']:
                st['bootloader'] = head[1].decode()
                save()
            image = b''
            send(b'ACK')
            continue
        send(b'ACK')
        data = get(n, 2.0)
        if data is None:
            return
        if not image and data.startswith(b'FIRMWARE') and int(st['bootloader']) < 2:
            return   # an old bootloader cannot take the image: no ACK
        image += data
        send(b'ACK')


load()
text = b''
while True:
    b = get(1, None)
    reload_if_changed()
    if st['present'] != '1':
        continue
    if b == b'\xAA':
        head = get(4, 0.5)
        if head is None:
            continue
        payload = get(head[1], 0.5) if head[1] else b''
        if payload is not None and st['app'] == '1':
            command(head[0], payload)
        continue
    text = (text + b)[-4:]
    if b == b'1':
        send(b'SUCCESS' if st['app'] == '1' else b'BOOTLOADER')
    elif text == b'boot':
        text = b''
        boot()
