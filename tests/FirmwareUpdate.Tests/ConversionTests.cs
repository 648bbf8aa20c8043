using System.Runtime.InteropServices;
using StingrayHartPortAPI;
using UTIL;
using Xunit;

namespace FirmwareUpdate.Tests
{
    // The firmware library's text, number and structure conversions.
    public class ConversionTests
    {
        [StructLayout(LayoutKind.Sequential)]
        struct Header
        {
            public int Length;
            public short Kind;
        }

        [Fact]
        public void NumbersTextAndStructuresConvertAndConvertBack()
        {
            // A text whose only kept characters are a sign or a dot reads as 0.
            Assert.Equal(0, MyMath.GetNumberDouble("T-"));
            Assert.Equal(0, MyMath.GetNumberDouble("No."));
            Assert.Equal(12.5, MyMath.GetNumberDouble("12.5mA"));
            Assert.Equal(-0.5, MyMath.GetNumberDouble("-.5"));
            Assert.Equal(0, MyMath.GetNumberInt32("T-"));
            Assert.Equal(-42, MyMath.GetNumberInt32("ID-42"));
            Assert.Equal(0, StingrayHartPort.GetNumberDouble("No."));
            Assert.Equal(12.5, StingrayHartPort.GetNumberDouble("12.5mA"));
            Assert.Equal(0, StingrayHartPort.GetNumberInt32("T-"));
            Assert.Equal(-42, StingrayHartPort.GetNumberInt32("ID-42"));
            // Hex text is UTF-8, as HexStringToString reads it back.
            Assert.Equal("41447543", DataPacketTrans.StringToHexString("ADuC"));
            Assert.Equal("E6B8A9", DataPacketTrans.StringToHexString("温"));
            Assert.Equal("温度 25°C", DataPacketTrans.HexStringToString(DataPacketTrans.StringToHexString("温度 25°C")));
            // A structure followed by a text comes back with the text.
            byte[] bytes = DataPacketTrans.StructToBytes(new Header { Length = 7, Kind = 2 }, "T40 温");
            string text;
            var header = (Header)DataPacketTrans.BytesToStruct(bytes, typeof(Header), out text);
            Assert.Equal(7, header.Length);
            Assert.Equal(2, header.Kind);
            Assert.Equal("T40 温", text);
        }
    }
}
