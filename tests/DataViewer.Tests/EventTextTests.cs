/*
 * Tests the Desc text of event-log entries. Pump errors are looked up by code in one of two
 * tables, chosen by the v1000 flag, and clock changes show two dates. Snapshot events are built
 * from their fields, and serial and part-number events read NUL-terminated ASCII. Each test fills
 * an entry with an object initializer and checks either the whole text or its ending.
 */
using System;
using System.Text;
using OxyTest;
using Xunit;

namespace DataViewer.Tests
{
    public class EventTextTests
    {
        /// <summary>
        /// Text expected wherever an error code has no row in the table.
        /// </summary>
        private const string NoDescription = "No Description available! Contact Fabrikam support.";

        [Fact]
        public void PumpErrorTextComesFromTheTableOfItsDevice()
        {
            // The expected text reads usParameterNo as the error number, ulParameter2 as the
            // runtime and ulParameter1 as the frequency in Hz.
            ELOG plain = new ELOG { ucEvent = 2, usParameterNo = 3, ulParameter1 = 500, ulParameter2 = 1234 };
            Assert.Equal("Pump Error Nr. 3 Runtime: 1234 @ 500Hz Err Description: Bearing,temperature error", plain.Desc);

            // With v1000 set, code 4097 is looked up in the other table, and pumpid is appended
            // after the description.
            ELOG v1000 = new ELOG { ucEvent = 2, usParameterNo = 4097, v1000 = true, pumpid = " WH" };
            Assert.EndsWith("Err Description: Undervoltage (Uv),alarm WH", v1000.Desc);
        }

        /// <summary>
        /// Each code has no row in its table: 22 in the plain table, and 409 in the v1000 one.
        /// </summary>
        [Theory]
        [InlineData(22, false)]
        [InlineData(409, true)]
        public void PumpErrorMissingFromTheTableHasNoDescription(ushort code, bool v1000)
        {
            ELOG error = new ELOG { ucEvent = 2, usParameterNo = code, v1000 = v1000 };
            Assert.EndsWith("Err Description: " + NoDescription, error.Desc);
        }

        [Fact]
        public void ClockChangeShowsBothTimes()
        {
            // 0 and 86400 are Unix seconds one day apart, so they show as consecutive days at
            // midnight, in day.month.year form.
            ELOG clock = new ELOG { ucEvent = 8, ulParameter1 = 0, ulParameter2 = 86400 };
            Assert.Equal("Time was changed from 01.01.1970 00:00:00 to 02.01.1970 00:00:00", clock.Desc);
            // Event 4 yields an empty string.
            Assert.Equal("", new ELOG { ucEvent = 4 }.Desc);
        }

        [Fact]
        public void SnapshotEventsDescribeThemselves()
        {
            // Software version 10203 is split into 1, 02 and 03. Pump type 136 gives the same
            // padded name that OxyData.getPumpText returns.
            ELOGS1 powerOn = new ELOGS1 { ucEvent = 0, usP1_ConvType = 1, usP23_PumpType = 136, usP2_SoftVer = 10203 };
            Assert.Equal("Pump Power On. ConvType: TURBOVAC i/iX WR  PumpType:TURBOVAC SL 80       " + Environment.NewLine
                + "Software Version: 1.02.03", powerOn.Desc);
            // A version of 9999 leaves nothing after the label.
            Assert.EndsWith("Software Version: ", new ELOGS1 { ucEvent = 0, usP2_SoftVer = 9999 }.Desc);

            // Event 3 shows changedPars as it stands.
            Assert.Equal("Gauge changed", new ELOGS1 { ucEvent = 3, changedPars = "Gauge changed" }.Desc);
            Assert.Equal("Factory reset was performed.", new ELOGS1 { ucEvent = 9 }.Desc);
        }

        [Fact]
        public void SerialEventsShowTheirNumberOrNA()
        {
            // The NUL after "AB12" must end the text, so "XYZ" never shows.
            byte[] serial = Encoding.ASCII.GetBytes("AB12\0XYZ");

            ELOGS2 converterSerial = new ELOGS2();
            // A new entry's bytes are all zero, so the first byte is zero and N/A is shown.
            Assert.Equal("Converter Serial Number: N/A", converterSerial.Desc);
            Array.Copy(serial, converterSerial.SerialNumber, serial.Length);
            Assert.Equal("Converter Serial Number: AB12", converterSerial.Desc);

            ELOGS3 converterPart = new ELOGS3();
            Assert.Equal("Converter part number: N/A", converterPart.Desc);
            Array.Copy(serial, converterPart.PartNumber, serial.Length);
            Assert.Equal("Converter part number: AB12", converterPart.Desc);

            ELOGS4 pumpSerial = new ELOGS4();
            Assert.Equal("Pump serial number: N/A", pumpSerial.Desc);
            Array.Copy(serial, pumpSerial.SerialNumberBytes, serial.Length);
            Assert.Equal("Pump serial number: AB12", pumpSerial.Desc);

            ELOGS5 pumpPart = new ELOGS5();
            Assert.Equal("Pump part number: N/A", pumpPart.Desc);
            // These 18 bytes contain no zero, so ELOGS5.Desc stops at its 18-byte bound and shows
            // every character.
            pumpPart.usP350 = Encoding.ASCII.GetBytes("123456789012345678");
            Assert.Equal("Pump part number: 123456789012345678", pumpPart.Desc);
        }
    }
}
