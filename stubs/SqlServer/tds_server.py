#!/usr/bin/env python3
"""A stand-in for Microsoft SQL Server written for this build.

It speaks the part of TDS 7.4 that Mono's System.Data.SqlClient uses (pre-login without
encryption, login with SQL authentication, SQL batches, sp_executesql RPCs, transactions and
bulk loads) and hands every statement to SQLite, one file per database in --dir. Only the
T-SQL that the project sends is translated (TOP n, N'' literals, a trailing comma in CREATE
TABLE, the dbo schema, CREATE DATABASE, USE, SET FMTONLY, @@trancount, sp_tablecollations_100).

Start: python3 tds_server.py --port 1433 --dir /tmp/sqldata   (or env SQLSTUB_PORT / SQLSTUB_DIR)
"""
import argparse
import datetime
import os
import re
import socketserver
import sqlite3
import struct
import threading

COLLATION = b"\x09\x04\xd0\x00\x34"
EPOCH = datetime.datetime(1900, 1, 1)
LOCK = threading.Lock()


class SqlError(Exception):
    def __init__(self, number, message, cls=16):
        Exception.__init__(self, message)
        self.number, self.message, self.cls = number, message, cls


def bvarchar(s):
    b = s.encode("utf-16-le")
    return bytes([len(s)]) + b


def usvarchar(s):
    return struct.pack("<H", len(s)) + s.encode("utf-16-le")


def envchange(kind, new, old=b""):
    body = bytes([kind]) + new + old
    return b"\xe3" + struct.pack("<H", len(body)) + body


def done(status=0, count=None, token=0xFD, cmd=0xC1):
    if count is not None:
        status |= 0x10
    return bytes([token]) + struct.pack("<HHQ", status, cmd, count or 0)


def error_token(e, server="stub"):
    body = (struct.pack("<iBB", e.number, 1, e.cls) + usvarchar(e.message) + bvarchar(server)
            + bvarchar("") + struct.pack("<i", 1))
    return b"\xaa" + struct.pack("<H", len(body)) + body


# ---- values: TDS type info and values, both ways ----------------------------------------------

def sql_type(decl):
    """The TDS column type for a declared SQLite/T-SQL type name, or None."""
    d = (decl or "").lower()
    if "bigint" in d:
        return "bigint"
    if "int" in d:
        return "int"
    if "bit" in d:
        return "bit"
    if any(k in d for k in ("float", "real", "double", "decimal", "numeric", "money")):
        return "float"
    if "date" in d or "time" in d:
        return "datetime"
    if "char" in d or "text" in d:
        return "nvarchar"
    if "binary" in d or "blob" in d or "image" in d:
        return "varbinary"
    return None


def value_type(values):
    vs = [v for v in values if v is not None]
    if not vs:
        return "nvarchar"
    if all(isinstance(v, int) for v in vs):
        return "int" if all(-2 ** 31 <= v < 2 ** 31 for v in vs) else "bigint"
    if all(isinstance(v, (int, float)) for v in vs):
        return "float"
    if all(isinstance(v, bytes) for v in vs):
        return "varbinary"
    if all(isinstance(v, datetime.datetime) for v in vs):
        return "datetime"
    return "nvarchar"


def type_info(t):
    return {"int": b"\x26\x04", "bigint": b"\x26\x08", "bit": b"\x68\x01", "float": b"\x6d\x08",
            "datetime": b"\x6f\x08", "nvarchar": b"\xe7\x40\x1f" + COLLATION,
            "varbinary": b"\xa5\x40\x1f"}[t]


def parse_datetime(v):
    if isinstance(v, datetime.datetime):
        return v
    s = str(v).strip().replace("T", " ")
    for f in ("%Y-%m-%d %H:%M:%S.%f", "%Y-%m-%d %H:%M:%S", "%Y-%m-%d %H:%M", "%Y-%m-%d"):
        try:
            return datetime.datetime.strptime(s, f)
        except ValueError:
            pass
    raise SqlError(241, "Conversion failed when converting date and/or time from character string.")


def encode_value(t, v):
    if v is None:
        return b"\xff\xff" if t in ("nvarchar", "varbinary") else b"\x00"
    if t == "int":
        return b"\x04" + struct.pack("<i", int(v))
    if t == "bigint":
        return b"\x08" + struct.pack("<q", int(v))
    if t == "bit":
        return b"\x01" + bytes([1 if v else 0])
    if t == "float":
        return b"\x08" + struct.pack("<d", float(v))
    if t == "datetime":
        d = parse_datetime(v)
        delta = d - EPOCH
        ticks = round((delta.seconds + delta.microseconds / 1e6) * 300)
        return b"\x08" + struct.pack("<iI", delta.days, ticks)
    if t == "varbinary":
        return struct.pack("<H", len(v)) + bytes(v)
    s = v if isinstance(v, str) else str(v)
    b = s[:4000].encode("utf-16-le")
    return struct.pack("<H", len(b)) + b


class Reader:
    def __init__(self, data, pos=0):
        self.data, self.pos = data, pos

    def take(self, n):
        b = self.data[self.pos:self.pos + n]
        self.pos += n
        return b

    def u8(self):
        return self.take(1)[0]

    def unpack(self, fmt):
        return struct.unpack(fmt, self.take(struct.calcsize(fmt)))[0]

    def bvarchar(self):
        return self.take(self.u8() * 2).decode("utf-16-le")

    def type_info(self):
        """Reads a TYPE_INFO; returns (type byte, max length, scale)."""
        t = self.u8()
        if t in (0x30, 0x32, 0x34, 0x38, 0x3B, 0x3D, 0x3E, 0x7F, 0x28):
            return t, {0x30: 1, 0x32: 1, 0x34: 2, 0x38: 4, 0x3B: 4, 0x3D: 8, 0x3E: 8, 0x7F: 8, 0x28: 3}[t], 0
        if t in (0x26, 0x68, 0x6D, 0x6F):
            return t, self.u8(), 0
        if t in (0x6A, 0x6C):
            n = self.u8()
            self.u8()
            return t, n, self.u8()
        if t in (0x2A, 0x29, 0x2B):
            return t, 0, self.u8()
        if t in (0xE7, 0xEF, 0xA7, 0xAF):
            n = self.unpack("<H")
            self.take(5)
            return t, n, 0
        if t in (0xA5, 0xAD):
            return t, self.unpack("<H"), 0
        raise SqlError(8009, "The stand-in does not read TDS type 0x%02x." % t)

    def value(self, info):
        t, n, scale = info
        if t in (0xE7, 0xEF, 0xA7, 0xAF, 0xA5, 0xAD):
            if n == 0xFFFF:
                total = self.unpack("<Q")
                if total == 0xFFFFFFFFFFFFFFFF:
                    return None
                b = b""
                while True:
                    chunk = self.unpack("<I")
                    if chunk == 0:
                        break
                    b += self.take(chunk)
            else:
                size = self.unpack("<H")
                if size == 0xFFFF:
                    return None
                b = self.take(size)
            if t in (0xE7, 0xEF):
                return b.decode("utf-16-le")
            if t in (0xA7, 0xAF):
                return b.decode("latin-1")
            return b
        size = n if t in (0x30, 0x32, 0x34, 0x38, 0x3B, 0x3D, 0x3E, 0x7F) else self.u8()
        if size == 0:
            return None
        b = self.take(size)
        if t in (0x26, 0x30, 0x34, 0x38, 0x7F):
            return int.from_bytes(b, "little", signed=(size != 1))
        if t in (0x68, 0x32):
            return b[0]
        if t in (0x6D, 0x3B, 0x3E):
            return struct.unpack("<f" if size == 4 else "<d", b)[0]
        if t in (0x6F, 0x3D):
            if size == 4:
                days, mins = struct.unpack("<HH", b)
                d = EPOCH + datetime.timedelta(days=days, minutes=mins)
            else:
                days, ticks = struct.unpack("<iI", b)
                d = EPOCH + datetime.timedelta(days=days, milliseconds=round(ticks * 10 / 3))
            return d.strftime("%Y-%m-%d %H:%M:%S.%f")[:-3]
        if t in (0x6A, 0x6C):
            v = int.from_bytes(b[1:], "little") / 10 ** scale
            return v if b[0] == 1 else -v
        if t in (0x28, 0x2A):
            day_bytes = b[-3:]
            d = datetime.datetime(1, 1, 1) + datetime.timedelta(days=int.from_bytes(day_bytes, "little"))
            if t == 0x2A:
                d += datetime.timedelta(microseconds=int.from_bytes(b[:-3], "little") / 10 ** scale * 1e6)
            return d.strftime("%Y-%m-%d %H:%M:%S.%f")[:-3]
        raise SqlError(8009, "The stand-in does not read TDS type 0x%02x." % t)


# ---- T-SQL to SQLite --------------------------------------------------------------------------

def split_batch(sql):
    """Splits a batch into statements at ';', before SET FMTONLY and before EXEC."""
    parts, cur, quote, i = [], "", None, 0
    starts = re.compile(r"(?i)(SET\s+FMTONLY\s+(ON|OFF)\b|EXEC(UTE)?\b)")
    while i < len(sql):
        c = sql[i]
        if quote:
            cur += c
            if c == quote:
                quote = None
        elif c in "'\"[":
            quote = "]" if c == "[" else c
            cur += c
        elif c == ";":
            parts.append(cur)
            cur = ""
        else:
            m = starts.match(sql, i) if (i == 0 or not (sql[i - 1].isalnum() or sql[i - 1] in "_@.")) else None
            if m:
                parts.append(cur)
                if m.group(0).upper().startswith("SET"):
                    parts.append(m.group(0))
                cur, i = "", m.end()
                continue
            cur += c
        i += 1
    parts.append(cur)
    return [p.strip() for p in parts if p.strip()]


def translate(sql):
    sql = re.sub(r"(?<![\w'])N'", "'", sql)
    sql = re.sub(r"(?i)(\[dbo\]|\bdbo)\.", "", sql)
    m = re.match(r"(?is)^\s*SELECT\s+(DISTINCT\s+)?TOP\s*\(?\s*(\d+)\s*\)?\s+(.*)$", sql)
    if m:
        sql = "SELECT " + (m.group(1) or "") + m.group(3) + " LIMIT " + m.group(2)
    if re.match(r"(?is)^\s*CREATE\s+TABLE", sql):
        sql = re.sub(r",\s*\)\s*$", ")", sql)
    return sql


def bare_name(name):
    return name.strip().split(".")[-1].strip("[]\"")


# ---- one client connection --------------------------------------------------------------------

class Session(socketserver.BaseRequestHandler):
    def setup(self):
        self.db = None
        self.dbname = None
        self.fmtonly = False
        self.bulk = None
        self.tran = 0

    # packets
    def read_message(self):
        data, kind = b"", None
        while True:
            head = self.recv(8)
            if head is None:
                return None, None
            kind = head[0]
            data += self.recv(struct.unpack(">H", head[2:4])[0] - 8) or b""
            if head[1] & 1:
                return kind, data

    def recv(self, n):
        b = b""
        while len(b) < n:
            chunk = self.request.recv(n - len(b))
            if not chunk:
                return None
            b += chunk
        return b

    def send(self, payload, kind=4):
        size, pid, out = 4088, 1, b""
        for i in range(0, max(len(payload), 1), size):
            part = payload[i:i + size]
            last = i + size >= len(payload)
            out += struct.pack(">BBHHBB", kind, 1 if last else 0, len(part) + 8, 0, pid & 0xFF, 0) + part
            pid += 1
        self.request.sendall(out)

    def handle(self):
        try:
            while True:
                kind, data = self.read_message()
                if kind is None:
                    break
                if kind == 0x12:
                    self.send(self.prelogin())
                elif kind == 0x10:
                    self.send(self.login(data))
                elif kind == 0x01:
                    self.send(self.batch(data[struct.unpack("<I", data[:4])[0]:].decode("utf-16-le")))
                elif kind == 0x03:
                    self.send(self.rpc(data))
                elif kind == 0x0E:
                    self.send(self.transaction(data))
                elif kind == 0x07:
                    self.send(self.bulk_load(data))
                elif kind == 0x06:
                    self.send(done(0x20))
        except (ConnectionError, OSError):
            pass
        finally:
            if self.db:
                self.db.close()

    # handshake
    def prelogin(self):
        opts = [(0, b"\x0b\x00\x0c\x38\x00\x00"), (1, b"\x02"), (2, b"\x00"), (3, b""), (4, b"\x00")]
        head, body, off = b"", b"", 5 * len(opts) + 1
        for tok, val in opts:
            head += struct.pack(">BHH", tok, off + len(body), len(val))
            body += val
        return head + b"\xff" + body

    def login(self, data):
        def field(at):
            off, n = struct.unpack("<HH", data[at:at + 4])
            return data[off:off + n * 2].decode("utf-16-le")
        database = field(68) or "master"
        try:
            self.use(database)
        except SqlError as e:
            return error_token(e) + done(0x02)
        ack = b"\x01\x74\x00\x00\x04" + bvarchar("Microsoft SQL Server") + b"\x0b\x00\x0c\x38"
        return (envchange(1, bvarchar(self.dbname), bvarchar("master"))
                + envchange(7, b"\x05" + COLLATION, b"\x00")
                + envchange(4, bvarchar("4096"), bvarchar("4096"))
                + b"\xad" + struct.pack("<H", len(ack)) + ack + done())

    def path(self, name):
        return os.path.join(self.server.dir, bare_name(name).lower() + ".db")

    def use(self, name):
        path = self.path(name)
        if not os.path.exists(path):
            raise SqlError(4060, 'Cannot open database "%s" requested by the login. The login failed.'
                           % bare_name(name), 11)
        if self.db:
            self.db.close()
        self.db = sqlite3.connect(path, timeout=10, isolation_level=None, check_same_thread=False)
        self.dbname = bare_name(name)

    # commands
    def batch(self, sql, params=None, token=0xFD):
        out, self.fmtonly = [], False
        if os.environ.get("SQLSTUB_LOG"):
            print(repr(sql), flush=True)
        try:
            for st in split_batch(sql):
                out.append(self.statement(st, params or {}))
        except SqlError as e:
            out.append(error_token(e) + done(0x02))
        except sqlite3.Error as e:
            out.append(error_token(self.sql_error(e)) + done(0x02))
        out = out or [done()]
        # each part ends in a DONE (13 bytes): all but the last of a batch say more follows
        last = len(out) - 1 if token == 0xFD else len(out)
        return b"".join(o[:-13] + bytes([token, o[-12] | (0x01 if i < last else 0)]) + o[-11:]
                        for i, o in enumerate(out))

    def sql_error(self, e):
        m = re.match(r"no such table: (.*)", str(e))
        if m:
            return SqlError(208, "Invalid object name '%s'." % m.group(1))
        return SqlError(102, str(e))

    def statement(self, st, params):
        low = st.lower()
        m = re.match(r"(?is)^set\s+fmtonly\s+(on|off)$", st)
        if m:
            self.fmtonly = m.group(1).lower() == "on"
            return done()
        if low.startswith("set ") or low.startswith("if @@trancount"):
            return done()
        if re.match(r"(?i)^select\s+@@trancount$", st):
            return self.result(["tc"], [(self.tran,)], ["int"])
        m = re.match(r"(?is)^create\s+database\s+(\S+)$", st)
        if m:
            with LOCK:
                if os.path.exists(self.path(m.group(1))):
                    raise SqlError(1801, "Database '%s' already exists. Choose a different database name."
                                   % bare_name(m.group(1)))
                sqlite3.connect(self.path(m.group(1))).close()
            return done()
        m = re.match(r"(?is)^use\s+(\S+)$", st)
        if m:
            self.use(m.group(1))
            return envchange(1, bvarchar(self.dbname), bvarchar("")) + done()
        m = re.match(r"(?is)^(?:\w*\.\.)?sp_tablecollations_\d+\s+N?'(.*)'$", st)
        if m:
            cols = self.db.execute("PRAGMA table_info(%s)" % bare_name(m.group(1).replace("''", "'"))).fetchall()
            return self.result(["colid", "name", "tds_collation", "collation_name"],
                               [(c[0] + 1, c[1], COLLATION if sql_type(c[2]) == "nvarchar" else None,
                                 "Latin1_General_CI_AS" if sql_type(c[2]) == "nvarchar" else None) for c in cols],
                               ["int", "nvarchar", "varbinary", "nvarchar"])
        m = re.match(r"(?is)^insert\s+bulk\s+(\S+)\s*\((.*)\)", st)
        if m:
            self.bulk = bare_name(m.group(1))
            return done()
        sql = translate(st)
        if self.fmtonly and not low.startswith("select"):
            return done()
        cur = self.db.execute(sql, params)
        if cur.description is None:
            if re.match(r"(?i)^(insert|update|delete)\b", sql):
                return done(count=cur.rowcount, cmd=0xC3)
            return done()
        names = [d[0] for d in cur.description]
        rows = [] if self.fmtonly else cur.fetchall()
        declared = self.declared_types(sql)
        types = [sql_type(declared.get(n.lower())) or value_type([r[i] for r in rows]) for i, n in enumerate(names)]
        return self.result(names, rows, types)

    def declared_types(self, sql):
        m = re.search(r"(?is)\bfrom\s+([\w\[\]\.\"]+)", sql)
        if not m:
            return {}
        return {c[1].lower(): c[2] for c in self.db.execute("PRAGMA table_info(%s)" % bare_name(m.group(1)))}

    def result(self, names, rows, types):
        out = b"\x81" + struct.pack("<H", len(names))
        for n, t in zip(names, types):
            out += struct.pack("<IH", 0, 0x09) + type_info(t) + bvarchar(n)
        for r in rows:
            out += b"\xd1" + b"".join(encode_value(t, v) for t, v in zip(types, r))
        return out + done(count=len(rows))

    def rpc(self, data):
        r = Reader(data, struct.unpack("<I", data[:4])[0])
        n = r.unpack("<H")
        proc = r.unpack("<H") if n == 0xFFFF else r.take(n * 2).decode("utf-16-le")
        r.take(2)
        params = []
        while r.pos < len(data):
            name = r.bvarchar()
            r.u8()
            params.append((name, r.value(r.type_info())))
        if proc not in (10, "sp_executesql"):
            return error_token(SqlError(2812, "Could not find stored procedure '%s'." % proc)) + done(0x02, token=0xFE)
        values = {}
        for name, v in params[2:]:
            values[name.lstrip("@")] = v
        return self.batch(params[0][1], values, 0xFF) + b"\x79" + struct.pack("<i", 0) + done(token=0xFE)

    def transaction(self, data):
        r = Reader(data, struct.unpack("<I", data[:4])[0])
        req = r.unpack("<H")
        if req == 5:
            self.db.execute("BEGIN")
            self.tran = 1
            return envchange(8, b"\x08" + struct.pack("<Q", 1), b"\x00") + done()
        if self.tran:
            self.db.execute("COMMIT" if req == 7 else "ROLLBACK")
        self.tran = 0
        return envchange(9 if req == 7 else 10, b"\x00", b"\x08" + struct.pack("<Q", 1)) + done()

    def bulk_load(self, data):
        r = Reader(data)
        try:
            if r.u8() != 0x81:
                raise SqlError(4804, "Bulk load data was expected.")
            cols = []
            for _ in range(r.unpack("<H")):
                r.take(6)
                info = r.type_info()
                cols.append((r.bvarchar(), info))
            rows = []
            while r.u8() == 0xD1:
                rows.append(tuple(r.value(info) for _, info in cols))
            names = ",".join('"%s"' % c[0] for c in cols)
            self.db.executemany('INSERT INTO "%s" (%s) VALUES (%s)' % (self.bulk, names, ",".join("?" * len(cols))), rows)
            return done(count=len(rows), cmd=0xF0)
        except SqlError as e:
            return error_token(e) + done(0x02)
        except sqlite3.Error as e:
            return error_token(self.sql_error(e)) + done(0x02)


class Server(socketserver.ThreadingTCPServer):
    daemon_threads = True
    allow_reuse_address = True


def main():
    p = argparse.ArgumentParser(description="A stand-in for SQL Server over SQLite.")
    p.add_argument("--port", type=int, default=int(os.environ.get("SQLSTUB_PORT", "1433")))
    p.add_argument("--dir", default=os.environ.get("SQLSTUB_DIR", "sqldata"))
    a = p.parse_args()
    os.makedirs(a.dir, exist_ok=True)
    sqlite3.connect(os.path.join(a.dir, "master.db")).close()
    srv = Server(("127.0.0.1", a.port), Session)
    srv.dir = a.dir
    print("listening on 127.0.0.1,%d" % a.port, flush=True)
    srv.serve_forever()


if __name__ == "__main__":
    main()
