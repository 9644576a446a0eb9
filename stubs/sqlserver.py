#!/usr/bin/env python3
"""Stand-in for Microsoft SQL Server, for running DBAccess where no SQL Server can run.

It listens on 127.0.0.1 port 1433 and speaks just enough of TDS 7.4 for System.Data.SqlClient:
PRELOGIN (no encryption), LOGIN7 (any user and password), SQL batches and attention. SQLite runs
each batch, in memory or in the database file named by the first argument:

    python3 stubs/sqlserver.py [database-file]
"""
import socket
import sqlite3
import struct
import sys
import threading

PACKET_SIZE = 4096
COLLATION = bytes([0x09, 0x04, 0xD0, 0x00, 0x34])
INTN, FLTN, NVARCHAR = 0x26, 0x6D, 0xE7
DONE_ERROR, DONE_COUNT, DONE_ATTN = 0x02, 0x10, 0x20


def b_varchar(text):
    return bytes([len(text)]) + text.encode("utf-16-le")


def done(status, count=0):
    return struct.pack("<BHHQ", 0xFD, status, 0, count)


def read_message(conn):
    """Reads the packets of one message; returns its type and payload, or None at the end."""
    payload = b""
    while True:
        header = read_exactly(conn, 8)
        if header is None:
            return None
        kind, status, length = struct.unpack(">BBH", header[:4])
        body = read_exactly(conn, length - 8)
        if body is None:
            return None
        payload += body
        if status & 1:
            return kind, payload


def read_exactly(conn, size):
    data = b""
    while len(data) < size:
        chunk = conn.recv(size - len(data))
        if not chunk:
            return None
        data += chunk
    return data


def send_message(conn, payload):
    chunks = [payload[i:i + PACKET_SIZE - 8] for i in range(0, len(payload), PACKET_SIZE - 8)] or [b""]
    for number, chunk in enumerate(chunks, 1):
        status = 1 if number == len(chunks) else 0
        conn.sendall(struct.pack(">BBHHBB", 4, status, len(chunk) + 8, 0, number % 256, 0) + chunk)


def prelogin():
    version, encryption = bytes([16, 0, 0, 0, 0, 0]), bytes([2])
    options = struct.pack(">BHH", 0, 11, len(version)) + struct.pack(">BHH", 1, 17, 1) + b"\xff"
    return options + version + encryption


def loginack():
    body = bytes([1]) + bytes([0x74, 0, 0, 4]) + b_varchar("sqlserver.py") + bytes([16, 0, 0, 0])
    return struct.pack("<BH", 0xAD, len(body)) + body + done(0)


def column_type(values):
    present = [v for v in values if v is not None]
    if present and all(isinstance(v, int) for v in present):
        return INTN
    if present and all(isinstance(v, (int, float)) for v in present):
        return FLTN
    return NVARCHAR


def encode_value(kind, value):
    if kind == NVARCHAR:
        if value is None:
            return b"\xff\xff"
        text = str(value).encode("utf-16-le")
        return struct.pack("<H", len(text)) + text
    if value is None:
        return b"\x00"
    return b"\x08" + (struct.pack("<q", value) if kind == INTN else struct.pack("<d", value))


def rows_reply(names, rows):
    kinds = [column_type([row[i] for row in rows]) for i in range(len(names))]
    reply = struct.pack("<BH", 0x81, len(names))
    for name, kind in zip(names, kinds):
        reply += struct.pack("<IHB", 0, 1, kind)
        reply += struct.pack("<H", 8000) + COLLATION if kind == NVARCHAR else b"\x08"
        reply += b_varchar(name)
    for row in rows:
        reply += b"\xd1" + b"".join(encode_value(kind, value) for kind, value in zip(kinds, row))
    return reply + done(DONE_COUNT, len(rows))


def error_reply(message):
    text = message.encode("utf-16-le")
    body = struct.pack("<IBBH", 50000, 1, 16, len(message)) + text + b_varchar("sqlserver.py") + b_varchar("") + struct.pack("<I", 1)
    return struct.pack("<BH", 0xAA, len(body)) + body + done(DONE_ERROR)


def run_batch(database, lock, payload):
    headers_length = struct.unpack("<I", payload[:4])[0]
    sql = payload[headers_length:].decode("utf-16-le")
    with lock:
        try:
            cursor = database.execute(sql)
            if cursor.description is None:
                return done(DONE_COUNT, max(cursor.rowcount, 0))
            return rows_reply([column[0] for column in cursor.description], cursor.fetchall())
        except sqlite3.Error as error:
            return error_reply(str(error))


def serve(conn, database, lock):
    with conn:
        while True:
            message = read_message(conn)
            if message is None:
                return
            kind, payload = message
            if kind == 0x12:
                send_message(conn, prelogin())
            elif kind == 0x10:
                send_message(conn, loginack())
            elif kind == 1:
                send_message(conn, run_batch(database, lock, payload))
            elif kind == 6:
                send_message(conn, done(DONE_ATTN))


def main():
    database = sqlite3.connect(sys.argv[1] if len(sys.argv) > 1 else ":memory:", isolation_level=None, check_same_thread=False)
    lock = threading.Lock()
    listener = socket.socket()
    listener.setsockopt(socket.SOL_SOCKET, socket.SO_REUSEADDR, 1)
    listener.bind(("127.0.0.1", 1433))
    listener.listen()
    while True:
        conn, _ = listener.accept()
        threading.Thread(target=serve, args=(conn, database, lock), daemon=True).start()


if __name__ == "__main__":
    main()
