#!/usr/bin/env python3
"""STAND-IN for a XenServer host (no XenServer runs here): serves XenAPI's JSON-RPC over HTTPS
on the address and port it is given, its state loaded from a JSON seed and, where --state names a
file, written there after every change. Written from the calls that Xen Backup makes; it is not
XenServer's code. Calls: session.login_with_password/logout; for every class get_all, get_record,
get_by_uuid, get_by_name_label, get_<field>, set_<field>, destroy; VM.shutdown, clean_shutdown,
hard_shutdown, start; and xe.<command>, which the xe stand-in (xe.py) sends. With --netns, the host
lives in that network namespace, and after host-shutdown a Wake-on-LAN magic packet for its link's MAC,
arriving on UDP port 9 in the namespace it was started from, powers it on again."""
import argparse, ctypes, json, os, socket, ssl, subprocess, sys, threading, time, uuid
from http.server import BaseHTTPRequestHandler, ThreadingHTTPServer


class XenError(Exception):
    def __init__(self, *words):
        super().__init__(words[0])
        self.words = [str(w) for w in words]


class Host:
    def __init__(self, seed, address, state_file, link):
        with open(seed) as f:
            data = json.load(f)
        self.user, self.password = data["user"], data["password"]
        self.objects = data["objects"]
        self.state_file, self.link, self.sessions, self.asleep = state_file, link, set(), None
        self.lock = threading.Lock()
        for pif in self.objects.get("PIF", {}).values():
            if pif.get("management"):
                pif["IP"] = address  # the management PIF answers on the server's address
        self.save()

    def save(self):
        if self.state_file:
            with open(self.state_file + ".tmp", "w") as f:
                json.dump({"user": self.user, "password": self.password, "objects": self.objects}, f, indent=1)
            os.replace(self.state_file + ".tmp", self.state_file)

    def table(self, cls):
        for name in self.objects:
            if name.lower() == cls.lower():
                return self.objects[name]
        return self.objects.setdefault(cls, {})

    def record(self, cls, ref):
        rec = self.table(cls).get(ref)
        if rec is None:
            raise XenError("HANDLE_INVALID", cls, ref)
        return rec

    def by_uuid(self, cls, value):
        for ref, rec in self.table(cls).items():
            if rec.get("uuid") == value:
                return ref
        raise XenError("UUID_INVALID", cls, value)

    def new(self, cls, rec):
        ref = "OpaqueRef:" + str(uuid.uuid4())
        rec.setdefault("uuid", str(uuid.uuid4()))
        self.table(cls)[ref] = rec
        return ref

    def drop_vbds(self, refs):
        for vbd in refs:
            rec = self.table("VBD").pop(vbd, None)
            if rec and rec.get("VM") in self.table("VM"):
                self.table("VM")[rec["VM"]]["VBDs"].remove(vbd)
            if rec and rec.get("VDI") in self.table("VDI"):
                self.table("VDI")[rec["VDI"]]["VBDs"].remove(vbd)

    def power(self, ref, wanted, state):
        rec = self.record("VM", ref)
        if rec["power_state"] != wanted:
            raise XenError("VM_BAD_POWER_STATE", ref, wanted, rec["power_state"])
        rec["power_state"] = state

    def call(self, method, params):
        if method == "session.login_with_password":
            if params[:2] != [self.user, self.password]:
                raise XenError("SESSION_AUTHENTICATION_FAILED", params[0] if params else "", "Authentication failure")
            ref = "OpaqueRef:" + str(uuid.uuid4())
            self.sessions.add(ref)
            return ref
        if not params or params[0] not in self.sessions:
            raise XenError("SESSION_INVALID", params[0] if params else "")
        args = params[1:]
        if method == "session.logout":
            self.sessions.discard(params[0])
            return None
        cls, _, call = method.partition(".")
        if cls == "xe":
            return self.xe(call, args[0])
        if not any(name.lower() == cls.lower() for name in self.objects) or not call:
            raise XenError("MESSAGE_METHOD_UNKNOWN", method)
        table = self.table(cls)
        if call == "get_all":
            return list(table)
        if call == "get_record":
            return self.record(cls, args[0])
        if call == "get_by_uuid":
            return self.by_uuid(cls, args[0])
        if call == "get_by_name_label":
            return [ref for ref, rec in table.items() if rec.get("name_label") == args[0]]
        if call.startswith("get_") and call[4:] in self.record(cls, args[0]):
            return self.record(cls, args[0])[call[4:]]
        if call.startswith("set_") and call[4:] in self.record(cls, args[0]):
            self.record(cls, args[0])[call[4:]] = args[1]
            return None
        if call == "destroy":
            rec = self.record(cls, args[0])
            self.drop_vbds(list(rec.get("VBDs", [])))
            del table[args[0]]
            return None
        if cls == "VM" and call in ("shutdown", "clean_shutdown", "hard_shutdown"):
            return self.power(args[0], "Running", "Halted")
        if cls == "VM" and call == "start":
            return self.power(args[0], "Halted", "Running")
        raise XenError("MESSAGE_METHOD_UNKNOWN", method)

    def xe(self, command, a):
        vms = self.table("VM")
        if command == "vm-import":
            doc, sr = a["export"], self.by_uuid("SR", a["sr-uuid"])
            vm = self.new("VM", {"name_label": doc["name_label"], "name_description": "", "power_state": "Halted",
                                 "is_a_template": False, "is_a_snapshot": False, "is_control_domain": False,
                                 "tags": list(doc.get("tags", [])), "VBDs": [], "snapshots": []})
            for disk in doc.get("disks", []):
                vdi = self.new("VDI", {"name_label": disk["name_label"], "name_description": "", "SR": sr,
                                       "virtual_size": disk["virtual_size"], "type": "user", "VBDs": []})
                vbd = self.new("VBD", {"VM": vm, "VDI": vdi, "userdevice": str(disk["userdevice"]), "type": "Disk"})
                vms[vm]["VBDs"].append(vbd)
                self.table("VDI")[vdi]["VBDs"].append(vbd)
            return vms[vm]["uuid"]
        if command == "vdi-import":
            vdi = self.record("VDI", self.by_uuid("VDI", a["uuid"]))
            vdi["imported_file"], vdi["imported_size"] = a["filename"], a["size"]
        elif command == "vm-param-set":
            vm = self.record("VM", self.by_uuid("VM", a["uuid"]))
            for key, value in a.items():
                if key != "uuid":
                    vm[key.replace("-", "_")] = value
        elif command == "vm-param-remove":
            vm = self.record("VM", self.by_uuid("VM", a["uuid"]))
            vm[a["param-name"]] = [v for v in vm[a["param-name"]] if v != a["param-key"]]
        elif command == "vm-shutdown":
            vm = self.record("VM", self.by_uuid("VM", a["uuid"]))
            if vm["power_state"] == "Halted":
                raise XenError("VM_BAD_POWER_STATE", a["uuid"], "Running", "Halted")
            vm["power_state"] = "Halted"
        elif command == "host-disable":
            self.record("Host", self.by_uuid("Host", a["host"]))["enabled"] = False
        elif command in ("host-shutdown", "host-reboot"):
            host = self.record("Host", self.by_uuid("Host", a["host"]))
            for vm in vms.values():
                if not vm.get("is_control_domain") and vm["power_state"] == "Running":
                    vm["power_state"] = "Halted"
            if command == "host-reboot":
                host["enabled"] = True
            threading.Thread(target=self.off, args=(host, command == "host-reboot"), daemon=True).start()
        else:
            raise XenError("UNKNOWN_COMMAND", command)
        return ""

    def off(self, host, back):
        """The host goes off the network; on a reboot it comes back some seconds later."""
        time.sleep(0.5)
        if self.link:
            subprocess.run(["ip", "link", "set", self.link, "down"], check=True)
            if back:
                self.boot()
            else:
                self.asleep = host
        elif not back:
            os._exit(0)

    def boot(self):
        time.sleep(float(os.environ.get("XENSERVER_REBOOT_SECONDS", "15")))
        subprocess.run(["ip", "link", "set", self.link, "up"], check=True)

    def wake(self, wol):
        """Wake-on-LAN: a magic packet for the link's MAC powers the host on, while it is off."""
        mac = subprocess.run(["ip", "-br", "link", "show", "dev", self.link], capture_output=True, text=True, check=True).stdout.split()[2]
        magic = b"\xff" * 6 + bytes.fromhex(mac.replace(":", "")) * 16
        while True:
            if wol.recv(2048)[:102] == magic and self.asleep is not None:
                with self.lock:
                    self.asleep["enabled"], self.asleep = True, None
                    self.save()
                self.boot()


def enter(netns):
    """Opens UDP port 9 here, where Wake-on-LAN broadcasts land, then moves into the host's namespace."""
    wol = socket.socket(socket.AF_INET, socket.SOCK_DGRAM)
    wol.setsockopt(socket.SOL_SOCKET, socket.SO_REUSEADDR, 1)
    wol.bind(("", 9))
    with open("/run/netns/" + netns) as f:
        if ctypes.CDLL(None, use_errno=True).setns(f.fileno(), 0x40000000) != 0:  # CLONE_NEWNET
            raise OSError(ctypes.get_errno(), "setns " + netns)
    return wol


class Handler(BaseHTTPRequestHandler):
    def do_POST(self):
        request = json.loads(self.rfile.read(int(self.headers["Content-Length"])))
        answer = {"jsonrpc": "2.0", "id": request.get("id")}
        try:
            with HOST.lock:
                answer["result"] = HOST.call(request["method"], request.get("params", []))
                HOST.save()
        except XenError as e:
            answer["error"] = {"code": 1, "message": e.words[0], "data": e.words[1:]}
        body = json.dumps(answer).encode()
        self.send_response(200)
        self.send_header("Content-Type", "application/json")
        self.send_header("Content-Length", str(len(body)))
        self.end_headers()
        self.wfile.write(body)

    def log_message(self, *args):
        pass


if __name__ == "__main__":
    p = argparse.ArgumentParser()
    p.add_argument("--address", default="127.0.0.1")
    p.add_argument("--port", type=int, default=443)
    p.add_argument("--seed", default=os.path.join(os.path.dirname(__file__), "seed.json"))
    p.add_argument("--state", help="file the state is written to after every change")
    p.add_argument("--cert", required=True, help="PEM file holding the certificate and its key")
    p.add_argument("--link", help="network link that goes down when the host shuts down")
    p.add_argument("--netns", help="network namespace the host lives in, its link inside it")
    o = p.parse_args()
    wol = enter(o.netns) if o.netns else None
    HOST = Host(o.seed, o.address, o.state, o.link)
    if wol:
        threading.Thread(target=HOST.wake, args=(wol,), daemon=True).start()
    httpd = ThreadingHTTPServer((o.address, o.port), Handler)
    context = ssl.SSLContext(ssl.PROTOCOL_TLS_SERVER)
    context.load_cert_chain(o.cert)
    httpd.socket = context.wrap_socket(httpd.socket, server_side=True)
    print("XenServer stand-in on https://%s:%d" % (o.address, o.port), flush=True)
    httpd.serve_forever()
