/*
 * Checks the code-to-name mappings and the Unix time conversions in OxyData.
 */
using OxyTest;
using Xunit;

namespace DataViewer.Tests
{
    public class OxyDataTests
    {
        /// <summary>
        /// Pump names are padded to 21 characters. Codes 183 and 189 lie between known codes yet
        /// fall to "Unknown Type".
        /// </summary>
        [Theory]
        [InlineData(180, "TURBOVAC 350/450 i   ")]
        [InlineData(182, "TURBOVAC 350/450 iX  ")]
        [InlineData(190, "TURBOVAC 90/250 i    ")]
        [InlineData(192, "TURBOVAC 90/250 iX   ")]
        [InlineData(136, "TURBOVAC SL 80       ")]
        [InlineData(183, "Unknown Type         ")]
        [InlineData(189, "Unknown Type         ")]
        public void PumpTextMapsTheTypeCodes(ushort code, string text)
        {
            Assert.Equal(text, OxyData.getPumpText(code));
        }

        /// <summary>
        /// Converter names are not padded. 7 is just past the last known code, 6.
        /// </summary>
        [Theory]
        [InlineData(0, "TURBOVAC i/iX CL")]
        [InlineData(6, "TURBOVAC SL 300")]
        [InlineData(7, "Unknown Type")]
        public void ConvTextMapsTheTypeCodes(ushort code, string text)
        {
            Assert.Equal(text, OxyData.getConvText(code));
        }

        [Fact]
        public void UnixTimeRoundTrips()
        {
            // The round trip returns the same seconds, so both conversions share one epoch and
            // offset.
            Assert.Equal(1700000000u, OxyData.DateTimeToUnix(OxyData.UnixTimeStampToDateTime(1700000000)));
        }
    }
}
