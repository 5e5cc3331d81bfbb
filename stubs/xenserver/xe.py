#!/usr/bin/env python3
"""STAND-IN for xe, XenServer's command line (copied into the program folder as xe.exe):
xe -s <server> -u <user> -pw <password> <command> key=value ... [--force]. It sends the command to
the XenServer stand-in (server.py) and prints what xe prints; errors go to standard error."""
import json, os, ssl, sys, urllib.request


def rpc(url, method, params):
    body = json.dumps({"jsonrpc": "2.0", "method": method, "params": params, "id": 1}).encode()
    req = urllib.request.Request(url, body, {"Content-Type": "application/json"})
    with urllib.request.urlopen(req, context=ssl._create_unverified_context(), timeout=30) as r:
        answer = json.load(r)
    if answer.get("error"):
        raise RuntimeError(" ".join([answer["error"]["message"]] + answer["error"].get("data", [])))
    return answer.get("result")


def main(argv):
    opts, command, args = {}, None, {}
    i = 0
    while i < len(argv):
        if argv[i] in ("-s", "-u", "-pw", "-p"):
            opts[argv[i]] = argv[i + 1]
            i += 2
            continue
        if command is None:
            command = argv[i]
        elif argv[i].startswith("--"):
            args[argv[i][2:]] = True
        else:
            key, _, value = argv[i].partition("=")
            args[key] = value.strip("'\"")
        i += 1
    url = "https://%s:%s/jsonrpc" % (opts.get("-s", "127.0.0.1"), opts.get("-p", "443"))
    if command == "vm-import":
        with open(args["filename"]) as f:
            args["export"] = json.load(f)
    if command == "vdi-import":
        args["size"] = os.path.getsize(args["filename"])
    session = rpc(url, "session.login_with_password", [opts.get("-u", ""), opts.get("-pw", ""), "", "xe"])
    try:
        result = rpc(url, "xe." + command, [session, args])
    finally:
        if command not in ("host-shutdown", "host-reboot"):
            rpc(url, "session.logout", [session])
    if result:
        print(result)


if __name__ == "__main__":
    try:
        main(sys.argv[1:])
    except Exception as e:
        print("Error: %s" % e, file=sys.stderr)
        sys.exit(1)
