#!/usr/bin/env python3
# Stand-in for the racing game: sends telemetry datagrams (32-bit little-endian floats,
# speed at byte 28, gear at 132, lap at 144, engine rate at 148) to 127.0.0.1:20777.
# Usage: game.py GEAR ENGINERATE SPEED LAP [COUNT [RATE [LENGTH]]]
import socket, struct, sys, time

gear, engine_rate, speed, lap = (float(a) for a in sys.argv[1:5])
count = int(sys.argv[5]) if len(sys.argv) > 5 else 1
rate = float(sys.argv[6]) if len(sys.argv) > 6 else 30
length = int(sys.argv[7]) if len(sys.argv) > 7 else 152

packet = bytearray(max(length, 152))
for offset, value in ((28, speed), (132, gear), (144, lap), (148, engine_rate)):
    struct.pack_into('<f', packet, offset, value)
sock = socket.socket(socket.AF_INET, socket.SOCK_DGRAM)
for i in range(count):
    sock.sendto(bytes(packet[:length]), ('127.0.0.1', 20777))
    if i + 1 < count:
        time.sleep(1.0 / rate)
