/*
 * Stand-in for the Windows calls Welsaro.Components.GarminGPS18 makes to setupapi.dll and kernel32.dll,
 * emulating one Garmin GPS 18 USB on the interface GUID GarminGPS18.garmin_guid, as the Garmin USB
 * protocol the code speaks expects. No other device is present. Its
 * Welsaro.Components.GarminGPS18.dll.config maps both DLL names to this library under Mono.
 *   - the bulk-out packet-size query answers 64;
 *   - a session-start packet (type 0, id 5) is answered with type 0, id 6 on the next
 *     interrupt-in read;
 *   - the start-PVT command (type 20, id 10, data 49) makes later reads return PVT packets
 *     (type 20, id 51), the stop command (data 50) ends them;
 *   - interrupt-in reads give at most 64 bytes, a longer packet goes on in the next read;
 *   - ReadFile has nothing left over;
 *   - CreateFile opens the existing device only (OPEN_EXISTING), for one handle at a time, as the
 *     caller's share mode none asks; I/O answers only on that open handle.
 * The position it reports is GARMIN_STANDIN_POSITION ("lat,lon" in degrees), else 59.9139,10.7522.
 */
#include <errno.h>
#include <math.h>
#include <stdint.h>
#include <stdlib.h>
#include <string.h>
#include <time.h>
#include <stdio.h>

#define ERROR_NO_MORE_ITEMS 259
#define ERROR_INSUFFICIENT_BUFFER 122
#define IOCTL_GARMIN_USB_INTERRUPT_IN 0x222140
#define IOCTL_GARMIN_USB_BULK_OUT_PACKET_SIZE 0x222144
#define INTERRUPT_DATA_SIZE 64
#define HEADER_SIZE 12
#define DEVICE_HANDLE ((void *)0x47)
#define INVALID_HANDLE_VALUE ((void *)-1)
#define OPEN_EXISTING 3

static const unsigned char garmin_guid[16] = { /* 2C9C45C2-8E7D-4C08-A12D-816BBAE722C0 */
    0xC2, 0x45, 0x9C, 0x2C, 0x7D, 0x8E, 0x08, 0x4C, 0xA1, 0x2D, 0x81, 0x6B, 0xBA, 0xE7, 0x22, 0xC0 };
static const char device_path[] = "\\\\?\\usb#vid_091e&pid_0003#0001#{2c9c45c2-8e7d-4c08-a12d-816bbae722c0}";

/* packets waiting for interrupt-in reads, and what is left of the one being read */
static unsigned char pending[2048];
static size_t pending_length;
static int pvt_on;
static int device_open;

typedef struct { unsigned char guid[16]; } device_info_set;

static void queue_packet(unsigned char type, uint16_t id, const void *data, uint32_t size)
{
    unsigned char *p = pending + pending_length;
    memset(p, 0, HEADER_SIZE);
    p[0] = type;
    memcpy(p + 4, &id, 2);
    memcpy(p + 8, &size, 4);
    memcpy(p + HEADER_SIZE, data, size);
    pending_length += HEADER_SIZE + size;
}

static void queue_pvt(void)
{
    unsigned char d[64];
    double lat = 59.9139, lon = 10.7522;
    const char *position = getenv("GARMIN_STANDIN_POSITION");
    if (position)
        sscanf(position, "%lf,%lf", &lat, &lon);

    time_t now = time(NULL);
    float alt = 20.0f, epe = 3.0f, eph = 2.0f, epv = 2.5f, zero = 0.0f, msl = 18.0f;
    uint16_t fix = 3;  /* 3D */
    double tow = (double)((now - 315964800) % (7 * 86400)), lat_rad = lat * M_PI / 180.0, lon_rad = lon * M_PI / 180.0;
    int16_t leap = 18;
    uint32_t days = (uint32_t)((now - 631065600) / 86400);  /* since 1989-12-31 */

    memcpy(d, &alt, 4); memcpy(d + 4, &epe, 4); memcpy(d + 8, &eph, 4); memcpy(d + 12, &epv, 4);
    memcpy(d + 16, &fix, 2); memcpy(d + 18, &tow, 8); memcpy(d + 26, &lat_rad, 8); memcpy(d + 34, &lon_rad, 8);
    memcpy(d + 42, &zero, 4); memcpy(d + 46, &zero, 4); memcpy(d + 50, &zero, 4); memcpy(d + 54, &msl, 4);
    memcpy(d + 58, &leap, 2); memcpy(d + 60, &days, 4);
    queue_packet(20, 51, d, sizeof d);
}

void *SetupDiGetClassDevs(const unsigned char *guid, int enumerator, void *parent, uint32_t flags)
{
    device_info_set *set = malloc(sizeof *set);
    memcpy(set->guid, guid, 16);
    return set;
}

int SetupDiEnumDeviceInterfaces(device_info_set *set, void *info, const unsigned char *guid, uint32_t index, unsigned char *data)
{
    if (index != 0 || memcmp(guid, garmin_guid, 16) != 0) {
        errno = ERROR_NO_MORE_ITEMS;
        return 0;
    }
    memcpy(data + 4, guid, 16);
    return 1;
}

int SetupDiGetDeviceInterfaceDetail(device_info_set *set, unsigned char *data, unsigned char *detail, int size, int *required, void *info)
{
    /* the caller writes cbSize = 4 + its character size */
    int char_size = detail ? *(int32_t *)detail - 4 : 2;
    int needed = 4 + (int)sizeof device_path * char_size;
    if (required)
        *required = needed;
    if (!detail || size < needed) {
        errno = ERROR_INSUFFICIENT_BUFFER;
        return 0;
    }
    for (size_t i = 0; i < sizeof device_path; i++) {
        if (char_size == 2) {
            detail[4 + 2 * i] = device_path[i];
            detail[5 + 2 * i] = 0;
        } else {
            detail[4 + i] = device_path[i];
        }
    }
    return 1;
}

int SetupDiDestroyDeviceInfoList(device_info_set *set)
{
    free(set);
    return 1;
}

void *CreateFile(const char *name, uint32_t access, uint32_t share, void *security, uint32_t disposition, uint32_t flags, void *template_file)
{
    if (disposition != OPEN_EXISTING || device_open)
        return INVALID_HANDLE_VALUE;
    device_open = 1;
    return DEVICE_HANDLE;
}

int CloseHandle(void *handle)
{
    if (handle != DEVICE_HANDLE || !device_open)
        return 0;
    device_open = 0;
    return 1;
}

int DeviceIoControl(void *device, uint32_t code, void *in, uint32_t in_size, void *out, uint32_t out_size, uint32_t *returned, void *overlapped)
{
    *returned = 0;
    if (device != DEVICE_HANDLE || !device_open)
        return 0;
    if (code == IOCTL_GARMIN_USB_BULK_OUT_PACKET_SIZE) {
        intptr_t packet_size = 64;
        memcpy(out, &packet_size, out_size < sizeof packet_size ? out_size : sizeof packet_size);
        *returned = 4;
        return 1;
    }
    if (code == IOCTL_GARMIN_USB_INTERRUPT_IN) {
        if (pending_length == 0 && pvt_on)
            queue_pvt();
        size_t n = pending_length < out_size ? pending_length : out_size;
        if (n > INTERRUPT_DATA_SIZE)
            n = INTERRUPT_DATA_SIZE;
        memcpy(out, pending, n);
        memmove(pending, pending + n, pending_length - n);
        pending_length -= n;
        *returned = (uint32_t)n;
        return 1;
    }
    return 0;
}

int WriteFile(void *handle, const unsigned char *buffer, int length, int *written, void *overlapped)
{
    if (handle != DEVICE_HANDLE || !device_open)
        return 0;
    *written = length;
    if (length < HEADER_SIZE + 1)
        return 1;  /* the zero-length packet that ends a bulk transfer */

    uint16_t id;
    memcpy(&id, buffer + 4, 2);
    if (buffer[0] == 0 && id == 5) {
        uint32_t unit_id = 18;
        pending_length = 0;  /* a new session */
        queue_packet(0, 6, &unit_id, sizeof unit_id);
    } else if (buffer[0] == 20 && id == 10) {
        if (buffer[HEADER_SIZE] == 49)
            pvt_on = 1;
        else if (buffer[HEADER_SIZE] == 50)
            pvt_on = 0;
    }
    return 1;
}

int ReadFile(void *handle, unsigned char *buffer, uint32_t size, uint32_t *read, void *overlapped)
{
    *read = 0;
    return 1;
}
