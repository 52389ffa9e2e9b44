#!/usr/bin/env python3
# Stand-in for the display device: connects to the program's TCP server and prints
# each line it receives.
# Usage: display.py [HOST [PORT [COUNT]]]   (default 127.0.0.1 6000 10)
import socket, sys

host = sys.argv[1] if len(sys.argv) > 1 else '127.0.0.1'
port = int(sys.argv[2]) if len(sys.argv) > 2 else 6000
count = int(sys.argv[3]) if len(sys.argv) > 3 else 10

with socket.create_connection((host, port)) as sock:
    lines = sock.makefile('r', encoding='ascii')
    for _ in range(count):
        line = lines.readline()
        if not line:
            break
        print(line.rstrip('\n'), flush=True)
