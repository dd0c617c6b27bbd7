/* Stand-in for a TI-style Bluetooth LE dongle (a device) speaking HCI over a serial port, with
 * the simulated logger (logger.c) in radio range while its state file exists. It opens a
 * pseudo-terminal, prints the path to open, and answers each HCI command by its opcode and
 * content: GAP_DeviceInit, GAP_GetParam, GAP_DeviceDiscoveryRequest (listing the logger's
 * address), GAP_EstablishLinkRequest (the logger's address links, any other is refused),
 * GATT_WriteCharValue (acknowledged by the command status and the write response) and
 * GAP_TerminateLinkRequest. A logger command arrives as two writes to handle 0x0015, 20 bytes
 * then 11; joined, it goes to the logger, whose reply packets come back as notifications of at
 * most 20 bytes. Events are spaced as from a radio, so each arrives on its own.
 * Usage: dongle [spacing-ms] (default 50). */
#define _DEFAULT_SOURCE
#define _XOPEN_SOURCE 600
#include "logger.h"
#include <fcntl.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <termios.h>
#include <unistd.h>

static const unsigned char own_addr[6] = { 0x0d, 0x5a, 0x32, 0x2c, 0x4e, 0xb4 };
static int master, spacing_ms = 50, notify_on, part_len;
static unsigned char part[31];

static void event(const unsigned char *e, int len)
{
    if (write(master, e, len) != len)
        perror("write");
    usleep(spacing_ms * 1000);
}

/* HCI_ExtentionCommandStatus: 04 FF len 7F 06 status opcode(2) datalen data */
static void command_status(int status, int opcode, const unsigned char *data, int n)
{
    unsigned char e[32] = { 0x04, 0xff, 6 + n, 0x7f, 0x06, status, opcode & 0xff, opcode >> 8, n };
    memcpy(e + 9, data, n);
    event(e, 9 + n);
}

/* GAP_GetParam values: connection interval min and max, latency, supervision timeout */
static int param_value(int id)
{
    switch (id) {
    case 0x15: case 0x16: return 0x50;
    case 0x1a: return 0;
    case 0x19: return 0x7d0;
    }
    return 0;
}

static void notify(const unsigned char *packet, int len, void *ctx)
{
    int off, n;
    (void)ctx;
    for (off = 0; off < len && notify_on; off += n) {
        unsigned char e[31] = { 0x04, 0xff, 0, 0x1b, 0x05, 0x00, 0x00, 0x00, 0, 0x15, 0x00 };
        n = len - off < 20 ? len - off : 20;
        e[2] = 8 + n;
        e[8] = 2 + n;
        memcpy(e + 11, packet + off, n);
        event(e, 11 + n);
    }
}

static void command(int opcode, const unsigned char *p, int plen)
{
    unsigned char e[64], addr[6];
    int v, found;

    switch (opcode) {
    case 0xfe00: /* GAP_DeviceInit: status, then DeviceInitDone with our address, IRK and CSRK */
        command_status(0, opcode, NULL, 0);
        memcpy(e, (unsigned char[]){ 0x04, 0xff, 0x2c, 0x00, 0x06, 0x00 }, 6);
        memcpy(e + 6, own_addr, 6);
        memcpy(e + 12, (unsigned char[]){ 0x1b, 0x00, 0x04 }, 3);
        memset(e + 15, 0, 32);
        if (plen >= 34)
            memcpy(e + 15, p + 2, 32);
        event(e, 47);
        break;
    case 0xfe31: /* GAP_GetParam */
        v = param_value(plen ? p[0] : 0);
        command_status(0, opcode, (unsigned char[]){ v & 0xff, v >> 8 }, 2);
        break;
    case 0xfe04: /* GAP_DeviceDiscoveryRequest, then DeviceDiscoveryDone */
        command_status(0, opcode, NULL, 0);
        usleep(500000);
        found = logger_address(addr);
        memcpy(e, (unsigned char[]){ 0x04, 0xff, 4 + 8 * found, 0x01, 0x06, 0x00, found, 0x00, 0x00 }, 9);
        memcpy(e + 9, addr, 6);
        event(e, 7 + 8 * found);
        break;
    case 0xfe09: /* GAP_EstablishLinkRequest: highDuty, whiteList, addrType, address */
        if (plen < 9 || !logger_address(addr) || memcmp(addr, p + 3, 6)) {
            command_status(1, opcode, NULL, 0);
            break;
        }
        command_status(0, opcode, NULL, 0);
        memcpy(e, (unsigned char[]){ 0x04, 0xff, 0x13, 0x05, 0x06, 0x00, 0x00 }, 7);
        memcpy(e + 7, addr, 6);
        memcpy(e + 13, (unsigned char[]){ 0x00, 0x00, param_value(0x15), 0x00, 0x00, 0x00, param_value(0x19) & 0xff, param_value(0x19) >> 8, 0x00 }, 9);
        event(e, 22);
        memcpy(e, (unsigned char[]){ 0x04, 0xff, 0x0b, 0x07, 0x06, 0x00, 0x00, 0x00, param_value(0x15), 0x00, 0x00, 0x00, param_value(0x19) & 0xff, param_value(0x19) >> 8 }, 14);
        event(e, 14);
        notify_on = 0;
        part_len = 0;
        break;
    case 0xfd92: /* GATT_WriteCharValue: connHandle(2), handle(2), value */
        command_status(0, opcode, NULL, 0);
        event((unsigned char[]){ 0x04, 0xff, 0x06, 0x13, 0x05, 0x00, 0x00, 0x00, 0x00 }, 9);
        if (plen < 4)
            break;
        v = p[2] | p[3] << 8;
        if (v == 0x0016 && plen >= 5) {
            notify_on = p[4] & 1;
        } else if (v == 0x0015 && plen - 4 == 20) {
            memcpy(part, p + 4, 20);
            part_len = 20;
        } else if (v == 0x0015 && plen - 4 == 11 && part_len == 20) {
            memcpy(part + 20, p + 4, 11);
            part_len = 0;
            logger_command(part, 31, notify, NULL);
        }
        break;
    case 0xfe0a: /* GAP_TerminateLinkRequest, then LinkTerminated */
        command_status(0, opcode, NULL, 0);
        event((unsigned char[]){ 0x04, 0xff, 0x06, 0x06, 0x06, 0x00, 0x00, 0x00, 0x16 }, 9);
        notify_on = 0;
        break;
    default:
        command_status(0x01, opcode, NULL, 0);
    }
}

int main(int argc, char **argv)
{
    unsigned char buf[1024];
    int len = 0, n, slave;
    struct termios tio;

    if (argc > 1)
        spacing_ms = atoi(argv[1]);
    master = posix_openpt(O_RDWR | O_NOCTTY);
    if (master < 0 || grantpt(master) || unlockpt(master)) {
        perror("pty");
        return 1;
    }
    /* Kept open so the terminal stays raw and reads don't fail between clients. */
    slave = open(ptsname(master), O_RDWR | O_NOCTTY);
    tcgetattr(slave, &tio);
    cfmakeraw(&tio);
    tcsetattr(slave, TCSANOW, &tio);
    printf("%s\n", ptsname(master));
    fflush(stdout);

    for (;;) {
        n = read(master, buf + len, sizeof buf - len);
        if (n <= 0) {
            usleep(100000);
            continue;
        }
        len += n;
        /* one command: 01, opcode (low byte first), parameter length, parameters */
        while (len > 0) {
            if (buf[0] != 0x01) {
                memmove(buf, buf + 1, --len);
                continue;
            }
            if (len < 4 || len < 4 + buf[3])
                break;
            n = 4 + buf[3];
            command(buf[1] | buf[2] << 8, buf + 4, buf[3]);
            memmove(buf, buf + n, len - n);
            len -= n;
        }
    }
}
