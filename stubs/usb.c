/* Stand-in for Windows' HID stack (the host) with the logger plugged in: the hid.dll, setupapi.dll
 * and kernel32.dll calls that DeviceLibs.NativeMethods imports, built as one library installed as
 * libhid.so, libsetupapi.so and libkernel32.so, which is how Mono finds those DLLs. One HID
 * interface (vendor 0x2047, product 0x0301) is listed while the logger's state file exists; each
 * report written to it is handed to the simulated logger and its reply is what the next read gets. */
#include "logger.h"
#include <stdint.h>
#include <string.h>

#define LOGGER_PATH "\\\\?\\hid#vid_2047&pid_0301#logger#{4d1e55b2-f16f-11cf-88cb-001111000030}"
#define LOGGER_HANDLE ((intptr_t)0x4c0)
#define INVALID_HANDLE ((intptr_t)-1)
#define ERROR_FILE_NOT_FOUND 2
#define ERROR_INSUFFICIENT_BUFFER 122
#define ERROR_NO_MORE_ITEMS 259
#define ERROR_DEVICE_NOT_CONNECTED 1167

typedef struct { uint32_t d1; uint16_t d2, d3; uint8_t d4[8]; } GUID;
typedef struct { int32_t cbSize; GUID guid; int32_t flags; intptr_t reserved; } IFDATA;
typedef struct { int32_t size; uint16_t vendor, product, version; } ATTRIBUTES;

static const GUID hid_guid = { 0x4d1e55b2, 0xf16f, 0x11cf, { 0x88, 0xcb, 0x00, 0x11, 0x11, 0x00, 0x00, 0x30 } };
static int last_error;
static unsigned char reply[64];
static int reply_ready;

/* hid.dll */
void HidD_GetHidGuid(GUID *guid)
{
    *guid = hid_guid;
}

int HidD_GetAttributes(intptr_t handle, ATTRIBUTES *attr)
{
    if (handle != LOGGER_HANDLE)
        return 0;
    attr->vendor = 0x2047;
    attr->product = 0x0301;
    attr->version = 0x0100;
    return 1;
}

int HidD_FreePreparsedData(intptr_t *data)
{
    (void)data;
    return 1;
}

/* setupapi.dll */
intptr_t SetupDiGetClassDevs(const GUID *guid, void *enumerator, void *parent, int flags)
{
    (void)guid; (void)enumerator; (void)parent; (void)flags;
    return 1;
}

int SetupDiEnumDeviceInterfaces(intptr_t set, void *info, const GUID *guid, int index, IFDATA *data)
{
    (void)set; (void)info;
    if (index != 0 || memcmp(guid, &hid_guid, sizeof hid_guid) || !logger_present()) {
        last_error = ERROR_NO_MORE_ITEMS;
        return 0;
    }
    data->guid = hid_guid;
    data->flags = 1;
    return 1;
}

/* SP_DEVICE_INTERFACE_DETAIL_DATA: cbSize, then the path (UTF-8, as Mono passes strings) */
int SetupDiGetDeviceInterfaceDetail(intptr_t set, IFDATA *data, unsigned char *detail, int size, int *required, void *info)
{
    int need = 4 + (int)sizeof LOGGER_PATH;
    (void)set; (void)data; (void)info;
    if (required)
        *required = need;
    if (!detail || size < need) {
        last_error = ERROR_INSUFFICIENT_BUFFER;
        return 0;
    }
    memcpy(detail + 4, LOGGER_PATH, sizeof LOGGER_PATH);
    return 1;
}

int SetupDiDestroyDeviceInfoList(intptr_t set)
{
    (void)set;
    return 1;
}

/* kernel32.dll */
intptr_t CreateFile(const char *path, uint32_t access, int share, void *security, int disposition, int flags, void *templ)
{
    (void)access; (void)share; (void)security; (void)disposition; (void)flags; (void)templ;
    if (strcmp(path, LOGGER_PATH) || !logger_present()) {
        last_error = ERROR_FILE_NOT_FOUND;
        return INVALID_HANDLE;
    }
    return LOGGER_HANDLE;
}

static void keep_reply(const unsigned char *packet, int len, void *ctx)
{
    (void)ctx;
    memset(reply, 0, sizeof reply);
    memcpy(reply, packet, len);
    reply_ready = 1;
}

int WriteFile(intptr_t handle, const unsigned char *buffer, int count, int *written, void *overlapped)
{
    (void)overlapped;
    reply_ready = 0;
    if (handle != LOGGER_HANDLE || !logger_present() || count < 2 || buffer[0] != 0x3f || buffer[1] > count - 2) {
        last_error = ERROR_DEVICE_NOT_CONNECTED;
        return 0;
    }
    logger_command(buffer + 2, buffer[1], keep_reply, NULL);
    *written = count;
    return 1;
}

int ReadFile(intptr_t handle, unsigned char *buffer, int count, int *read, void *overlapped)
{
    (void)overlapped;
    if (handle != LOGGER_HANDLE || !reply_ready || !logger_present()) {
        last_error = ERROR_DEVICE_NOT_CONNECTED;
        return 0;
    }
    reply_ready = 0;
    *read = count < 64 ? count : 64;
    memcpy(buffer, reply, *read);
    return 1;
}

int CloseHandle(intptr_t handle)
{
    return handle == LOGGER_HANDLE;
}

int GetLastError(void)
{
    return last_error;
}
