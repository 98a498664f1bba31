#!/usr/bin/python3
"""Replacement MongoDB server for the tracking module's tests and tries.

MongoDB cannot be had on these machines, so this speaks MongoDB's wire protocol on 127.0.0.1
and hands each command to mongomock, which does the filtering, sorting and aggregation. It
answers only the commands that MongoDB.Driver sends for the module's calls.
Run it with Debian's python3-mongomock and python3-pymongo: /usr/bin/python3 server.py PORT
"""
import datetime
import itertools
import socketserver
import struct
import sys
import threading

import bson
import mongomock

OP_REPLY, OP_QUERY, OP_MSG = 1, 2004, 2013

client = mongomock.MongoClient()
lock = threading.Lock()
cursors = {}
cursor_ids = itertools.count(1)
connection_ids = itertools.count(1)
request_ids = itertools.count(1)


def hello():
    return {"ismaster": True, "isWritablePrimary": True, "helloOk": True,
            "maxBsonObjectSize": 16 * 1024 * 1024, "maxMessageSizeBytes": 48000000,
            "maxWriteBatchSize": 100000, "localTime": datetime.datetime.utcnow(),
            "logicalSessionTimeoutMinutes": 30, "minWireVersion": 0, "maxWireVersion": 13,
            "readOnly": False, "connectionId": next(connection_ids), "ok": 1.0}


def batch(ns, docs, batch_size, key):
    """Answers with one batch under key and keeps the rest for getMore."""
    docs = list(docs)
    cursor_id = 0
    if batch_size and len(docs) > batch_size:
        cursor_id = next(cursor_ids)
        cursors[cursor_id] = (ns, docs[batch_size:], batch_size)
        docs = docs[:batch_size]
    return {"id": bson.Int64(cursor_id), "ns": ns, key: docs}


def aggregate(collection, pipeline):
    # MongoDB's $count yields no document when nothing reaches it; mongomock yields {count: 0}.
    for index, stage in enumerate(pipeline):
        if "$count" in stage and not list(collection.aggregate(pipeline[:index])):
            return []
    return list(collection.aggregate(pipeline))


def run(command, db):
    name = next(iter(command))
    lowered = name.lower()
    if lowered in ("hello", "ismaster"):
        return hello()
    if lowered in ("ping", "endsessions"):
        return {"ok": 1.0}
    if name == "killCursors":
        for cursor_id in command["cursors"]:
            cursors.pop(cursor_id, None)
        return {"cursorsKilled": command["cursors"], "ok": 1.0}
    if name == "getMore":
        ns, docs, size = cursors.pop(command["getMore"], (None, [], 0))
        return {"cursor": batch(ns, docs, command.get("batchSize") or size, "nextBatch"), "ok": 1.0}

    collection = client[db][command[name]]
    if name == "insert":
        documents = command["documents"]
        collection.insert_many(documents)
        return {"n": len(documents), "ok": 1.0}
    if name == "delete":
        removed = 0
        for delete in command["deletes"]:
            if delete.get("limit") == 1:
                removed += collection.delete_one(delete["q"]).deleted_count
            else:
                removed += collection.delete_many(delete["q"]).deleted_count
        return {"n": removed, "ok": 1.0}
    if name == "find":
        cursor = collection.find(command.get("filter") or {}, command.get("projection"))
        if command.get("sort"):
            cursor = cursor.sort(list(command["sort"].items()))
        if command.get("skip"):
            cursor = cursor.skip(command["skip"])
        if command.get("limit"):
            cursor = cursor.limit(abs(command["limit"]))
        return {"cursor": batch(f"{db}.{command[name]}", cursor, command.get("batchSize"), "firstBatch"), "ok": 1.0}
    if name == "aggregate":
        docs = aggregate(collection, command["pipeline"])
        return {"cursor": batch(f"{db}.{command[name]}", docs, command.get("cursor", {}).get("batchSize"), "firstBatch"),
                "ok": 1.0}
    if name == "distinct":
        return {"values": collection.distinct(command["key"], command.get("query") or {}), "ok": 1.0}
    if name == "createIndexes":
        for index in command["indexes"]:
            collection.create_index(list(index["key"].items()), name=index.get("name"),
                                    unique=index.get("unique", False))
        return {"ok": 1.0}
    return {"ok": 0.0, "errmsg": f"no such command: '{name}'", "code": 59, "codeName": "CommandNotFound"}


def answer(command, db):
    try:
        with lock:
            return run(command, db)
    except Exception as error:  # a failed command is reported to the driver as MongoDB does
        return {"ok": 0.0, "errmsg": str(error), "code": 2, "codeName": "BadValue"}


class Connection(socketserver.BaseRequestHandler):
    def read(self, size):
        data = b""
        while len(data) < size:
            chunk = self.request.recv(size - len(data))
            if not chunk:
                raise EOFError
            data += chunk
        return data

    def send(self, request_id, op_code, body):
        header = struct.pack("<iiii", 16 + len(body), next(request_ids), request_id, op_code)
        self.request.sendall(header + body)

    def handle(self):
        try:
            while True:
                length, request_id, _, op_code = struct.unpack("<iiii", self.read(16))
                body = self.read(length - 16)
                if op_code == OP_QUERY:
                    # The driver's handshake: flags, collection name, skip, limit, then the command.
                    end = body.index(b"\0", 4)
                    db = body[4:end].decode().split(".")[0]
                    command = bson.decode(body[end + 9:end + 9 + struct.unpack("<i", body[end + 9:end + 13])[0]])
                    self.send(request_id, OP_REPLY,
                              struct.pack("<iqii", 0, 0, 0, 1) + bson.encode(answer(command, db)))
                elif op_code == OP_MSG:
                    flags, command = struct.unpack("<I", body[:4])[0], None
                    position, end = 4, len(body) - (4 if flags & 1 else 0)
                    while position < end:
                        kind = body[position]
                        size = struct.unpack("<i", body[position + 1:position + 5])[0]
                        if kind == 0:
                            command = bson.decode(body[position + 1:position + 1 + size])
                        else:
                            name_end = body.index(b"\0", position + 5)
                            command[body[position + 5:name_end].decode()] = bson.decode_all(
                                body[name_end + 1:position + 1 + size])
                        position += 1 + size
                    db = command.pop("$db", "admin")
                    reply = answer(command, db)
                    if not flags & 2:
                        self.send(request_id, OP_MSG, struct.pack("<IB", 0, 0) + bson.encode(reply))
        except (EOFError, ConnectionError):
            pass


class Server(socketserver.ThreadingTCPServer):
    daemon_threads = True
    allow_reuse_address = True


if __name__ == "__main__":
    with Server(("127.0.0.1", int(sys.argv[1])), Connection) as server:
        print(f"listening on 127.0.0.1:{sys.argv[1]}", flush=True)
        server.serve_forever()
