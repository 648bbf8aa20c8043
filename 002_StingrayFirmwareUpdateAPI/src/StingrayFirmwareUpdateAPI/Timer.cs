/*
 * Declares an empty internal Timer class with no members or behavior.
 */
using IniFile;
namespace StingrayFirmwareUpdateAPI
{
    class Timer
    {
    }
}
