"""Stand-in for SQL Server, which cannot be had on these machines.

Start: python3 stubs/sqlserver.py PORT. It listens on 127.0.0.1:PORT and speaks just the TDS that
Mono's SqlClient uses: PRELOGIN without encryption, LOGIN7 with any user and password, and SQL
batches. Each statement of a batch goes to one SQLite database that all connections share; rows
come back as NVARCHAR text, failures as errors. getdate() gives the current date and time.
"""
import datetime, socketserver, sqlite3, struct, sys, threading

PRELOGIN = bytes([0, 0, 11, 0, 6, 1, 0, 17, 0, 1, 0xFF, 16, 0, 0, 0, 0, 0, 2])  # encryption: none
NAME = "sqlserver.py".encode("utf-16-le")
ACK = bytes([1, 0x74, 0, 0, 4, len(NAME) // 2]) + NAME + bytes([16, 0, 0, 0])
COLLATION = bytes([9, 4, 0xD0, 0, 0x34])

db = sqlite3.connect(":memory:", check_same_thread=False, isolation_level=None)
db.create_function("getdate", 0, lambda: datetime.datetime.now().isoformat(" ", "milliseconds"))
lock = threading.Lock()


def text(value, size):  # UTF-16 text after its length: 1 byte counting characters, or 2 counting bytes
    data = value.encode("utf-16-le")
    return (len(data) // 2 if size == 1 else len(data)).to_bytes(size, "little") + data


def done(status, count=0):
    return struct.pack("<BHHQ", 0xFD, status, 0, count)


def statements(sql):
    part = ""
    for piece in sql.split(";"):
        part += piece + ";"
        if sqlite3.complete_statement(part):
            if part.strip(" \t\r\n;"):
                yield part
            part = ""


def run(sql):
    answers = []
    with lock:
        for statement in statements(sql):
            try:
                cursor = db.execute(statement)
                rows = cursor.fetchall()
            except sqlite3.Error as e:
                message = str(e).encode("utf-16-le")
                body = struct.pack("<iBBH", 50000, 1, 16, len(message) // 2) + message + bytes(2) + struct.pack("<i", 1)
                answers.append((struct.pack("<BH", 0xAA, len(body)) + body, 2, 0))
                break
            if cursor.description is None:
                answers.append((b"", 0x10 if cursor.rowcount >= 0 else 0, max(cursor.rowcount, 0)))
                continue
            answer = struct.pack("<BH", 0x81, len(cursor.description))
            for column in cursor.description:
                answer += struct.pack("<IHBH", 0, 1, 0xE7, 8000) + COLLATION + text(column[0], 1)
            for row in rows:
                answer += b"\xd1" + b"".join(b"\xff\xff" if v is None else text(str(v), 2) for v in row)
            answers.append((answer, 0x10, len(rows)))
    answers = answers or [(b"", 0, 0)]  # each DONE but the last says more follows
    return b"".join(a + done(s | (i + 1 < len(answers)), n) for i, (a, s, n) in enumerate(answers))


class Handler(socketserver.StreamRequestHandler):
    def handle(self):
        while True:
            data = b""
            while True:
                head = self.rfile.read(8)
                if len(head) < 8:
                    return
                kind, data = head[0], data + self.rfile.read(int.from_bytes(head[2:4], "big") - 8)
                if head[1] & 1:
                    break
            if kind == 0x12:
                answer = PRELOGIN
            elif kind == 0x10:
                answer = struct.pack("<BH", 0xAD, len(ACK)) + ACK + done(0)
            else:
                answer = run(data[int.from_bytes(data[:4], "little"):].decode("utf-16-le"))
            for i in range(0, len(answer), 4088):
                chunk = answer[i:i + 4088]
                last = int(i + 4088 >= len(answer))
                self.wfile.write(struct.pack(">BBHHBB", 4, last, len(chunk) + 8, 0, 1, 0) + chunk)


class Server(socketserver.ThreadingTCPServer):
    allow_reuse_address = daemon_threads = True


if __name__ == "__main__":
    with Server(("127.0.0.1", int(sys.argv[1])), Handler) as server:
        print("listening", flush=True)
        server.serve_forever()
