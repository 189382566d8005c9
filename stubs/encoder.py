#!/usr/bin/env python3
"""Stand-in for the magnetic encoder (a device): a plain Modbus RTU responder on a pseudo-terminal.

Prints the path of the terminal's far end as its first line, then answers frames until it is stopped.
Holds the slave IDs given on the command line (default 1), each with the application's input and holding
registers, and, while a slave is in its bootloader, answers the bootloader's functions at ID 0xF7.
A frame with a bad CRC, or for an ID it does not hold, gets no answer.
"""
import os, select, sys, tty

BOOTLOADER_ID = 0xF7
INPUT_REGISTERS = 59                    # InputRegistersEnum: DeviceType .. I2CTimeSinceLastSuccess
ERASE_CODE = b"\x42\x42\x42\x42"        # payload of enable bootloader and erase flash


def crc16(data):
    crc = 0xFFFF
    for byte in data:
        crc ^= byte
        for _ in range(8):
            crc = (crc >> 1) ^ 0xA001 if crc & 1 else crc >> 1
    return crc


def checksum(data):
    """The flash checksum, as AuxiliaryFunctions.GetChecksum computes it."""
    sum1 = sum2 = 0
    for byte in data:
        sum1 = (sum1 + byte) % 255
        sum2 = (sum2 + sum1) % 255
    return (sum2 << 8) | sum1


def words(values):
    return b"".join(value.to_bytes(2, "big") for value in values)


class Slave:
    def __init__(self, slave_id):
        serial = 0x00010000 * slave_id + 1000 + slave_id
        self.input = [100 + address for address in range(INPUT_REGISTERS)]
        self.input[3] = 1                                           # SystemState: SingleTurnAngleMode
        self.input[4:6] = [serial & 0xFFFF, serial >> 16]           # DeviceIDLow, DeviceIDHigh
        self.holding = {5: serial & 0xFFFF, 6: serial >> 16}
        self.in_bootloader = False
        self.flash = bytearray()
        self.programmed = False

    def application(self, function, payload):
        if function in (3, 4) and len(payload) == 4:
            start, quantity = int.from_bytes(payload[:2], "big"), int.from_bytes(payload[2:], "big")
            if function == 4:
                values = self.input[start:start + quantity]
            else:
                values = [self.holding.get(address, 0) for address in range(start, start + quantity)]
            if 0 < quantity <= 125 and len(values) == quantity:
                return bytes([2 * quantity]) + words(values)
        elif function == 6 and len(payload) == 4:
            self.holding[int.from_bytes(payload[:2], "big")] = int.from_bytes(payload[2:], "big")
            return payload
        elif function == 110 and payload == ERASE_CODE:
            self.in_bootloader = True
            return b"\x01"
        return None

    def bootloader(self, function, payload):
        if function == 100:
            return b"\x01\x02"                                      # version 1.2
        if function == 101 and payload == ERASE_CODE:
            self.flash, self.programmed = bytearray(), False
            return b""
        if function == 102:
            self.flash += payload
            self.programmed = True
            return b"\x01"
        if function == 103:
            return checksum(self.flash).to_bytes(2, "big")
        if function == 105:
            return checksum(self.flash).to_bytes(2, "big") + bytes([int(self.programmed), 0])
        if function == 104:
            self.in_bootloader = False
            return b""
        return None


def answer(slaves, frame):
    if len(frame) < 4 or crc16(frame[:-2]) != int.from_bytes(frame[-2:], "little"):
        return None
    slave_id, function, payload = frame[0], frame[1], frame[2:-2]
    if slave_id in slaves and not slaves[slave_id].in_bootloader:
        data = slaves[slave_id].application(function, payload)
    elif slave_id == BOOTLOADER_ID and any(slave.in_bootloader for slave in slaves.values()):
        data = next(slave for slave in slaves.values() if slave.in_bootloader).bootloader(function, payload)
    else:
        return None
    if data is None:
        return None
    reply = bytes([slave_id, function]) + data
    return reply + crc16(reply).to_bytes(2, "little")


def main():
    slaves = {int(arg): Slave(int(arg)) for arg in sys.argv[1:] or ["1"]}
    master, far_end = os.openpty()                                  # far_end stays open so reads never fail
    tty.setraw(far_end)
    print(os.ttyname(far_end), flush=True)
    while True:
        select.select([master], [], [])
        frame = b""
        while select.select([master], [], [], 0.02)[0]:             # a frame ends with a silence
            frame += os.read(master, 4096)
        reply = answer(slaves, frame)
        if reply:
            os.write(master, reply)


if __name__ == "__main__":
    main()
