/* Stand-in for the temperature and humidity data logger itself (a device): shared by the
 * USB HID stand-in (usb.c) and the BLE dongle stand-in (dongle.c). */
#ifndef LOGGER_H
#define LOGGER_H

/* Called once for each reply packet the logger sends. */
typedef void (*logger_emit)(const unsigned char *packet, int len, void *ctx);

/* The logger counts as present (plugged in, in range) while its state file exists. */
int logger_present(void);
/* The logger's BLE address in wire order (low byte first); 0 when absent. */
int logger_address(unsigned char addr[6]);
/* Runs one command (01 op ...), emitting its reply packets. */
void logger_command(const unsigned char *cmd, int len, logger_emit emit, void *ctx);

#endif
