/* Stand-in for FTDI's FTD2XX.dll (D2XX driver), only the calls FWupdateAPI makes: FT_ListDevices,
   FT_Open, FT_GetComPortNumber, FT_SetBitMode, FT_GetBitMode, FT_Close. One device, described by a
   pin file (path in $FTD2XX_PINS, else ./FTD2XX.pins) that the device stand-in writes with
   "COM<n>" on its first line; every CBUS bit-bang change is appended as "<mask> <mode>" so the
   device stand-in sees the pins. Handles are 32-bit, as FWupdateAPI declares them. */
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>

enum { FT_OK = 0, FT_INVALID_HANDLE = 1, FT_DEVICE_NOT_FOUND = 2, FT_IO_ERROR = 4 };
#define LIST_NUMBER_ONLY 0x80000000u
#define HANDLE 0x46544431u

static uint32_t open_handle;
static unsigned char pins;

static const char *pin_file(void)
{
    const char *p = getenv("FTD2XX_PINS");
    return p && *p ? p : "FTD2XX.pins";
}

static long com_number(void)
{
    long n = -1;
    FILE *f = fopen(pin_file(), "r");
    if (!f)
        return -1;
    if (fscanf(f, "COM%ld", &n) != 1)
        n = -1;
    fclose(f);
    return n;
}

int FT_ListDevices(uint32_t *arg1, uint32_t *arg2, uint32_t flags)
{
    (void)arg2;
    if (!(flags & LIST_NUMBER_ONLY))
        return FT_IO_ERROR;
    *arg1 = com_number() >= 0 ? 1 : 0;
    return FT_OK;
}

int FT_Open(uint32_t index, uint32_t *handle)
{
    if (index != 0 || com_number() < 0)
        return FT_DEVICE_NOT_FOUND;
    *handle = open_handle = HANDLE;
    return FT_OK;
}

int FT_Close(uint32_t handle)
{
    if (handle != HANDLE || open_handle != HANDLE)
        return FT_INVALID_HANDLE;
    open_handle = 0;
    return FT_OK;
}

int FT_GetComPortNumber(uint32_t handle, int64_t *port)
{
    if (handle != open_handle || !open_handle)
        return FT_INVALID_HANDLE;
    *port = com_number();
    return FT_OK;
}

int FT_SetBitMode(uint32_t handle, unsigned char mask, unsigned char mode)
{
    if (handle != open_handle || !open_handle)
        return FT_INVALID_HANDLE;
    FILE *f = fopen(pin_file(), "a");
    if (!f)
        return FT_IO_ERROR;
    fprintf(f, "%02X %02X\n", mask, mode);
    fclose(f);
    pins = mask;
    return FT_OK;
}

int FT_GetBitMode(uint32_t handle, unsigned char *mode)
{
    if (handle != open_handle || !open_handle)
        return FT_INVALID_HANDLE;
    *mode = (unsigned char)((pins >> 4) & pins & 0x0F);
    return FT_OK;
}
