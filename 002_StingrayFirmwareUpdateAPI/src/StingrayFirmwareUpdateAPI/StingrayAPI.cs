/*
 * Declares the enums the update API uses for send and display formats, line-end appending and wire
 * type; HART_UNIT and SERIAL_PORT are aliases sharing the values of HARTWIRE and UNKNOWN.
 */
using System.Windows;
using UTIL;
using System.Net.Sockets;

namespace StingrayFirmwareUpdateAPI
{
    public enum STRTOSEND_TYPE
    {
        STRING_SEND = 0,
        HEX_SEND = 1
    }

    public enum STRTORECEIVE_TYPE
    {
        STRING_DISPLAY = 0,
        HEX_DISPLAY = 1
    }

    public enum AppendType
    {
        AppendNothing = 0,
        AppendCR,
        AppendLF,
        AppendCRLF
    }

    public enum WIRE_TYPE
    {
        TWOWIRE = 0,
        SIXTWELVEWIRE = 1,
        FOURWIRE = 2,
        HARTWIRE = 3,
        RECERVED = 4,
        UNKNOWN = 5,
        HART_UNIT = HARTWIRE,
        SERIAL_PORT = UNKNOWN
    }
}
