/*
 * Tests LogEntry.CheckCrc, which compares crc8 with a byte-wrapped sum of fields, and the
 * properties that format stored values for display.
 */
using OxyTest;
using Xunit;

namespace DataViewer.Tests
{
    public class LogEntryTests
    {
        [Fact]
        public void CheckCrcComparesTheWrappedByteSumWithoutPressure3()
        {
            // 200 + 100 + 12 = 312, which wraps to 56.
            LogEntry entry = new LogEntry { EntryNo = 200, timeStamp = 100, pumpState = 12, crc8 = 56 };
            Assert.True(entry.CheckCrc());

            // The check still passes, so pressure3iX is not part of the sum.
            entry.pressure3iX = 1.5f;
            Assert.True(entry.CheckCrc());

            // The sum becomes 313, which wraps to 57 and no longer matches 56.
            entry.frequency = 1;
            Assert.False(entry.CheckCrc());
        }

        [Fact]
        public void DisplayPropertiesFormatTheStoredValues()
        {
            LogEntry entry = new LogEntry
            {
                pumpState = 12,
                pressure1 = 0.00123f,
                voltage = 2305,
                current = 17,
                timeStamp = 1700000000
            };

            Assert.Equal("Normal Operat.", entry.stateStr);
            // An unmapped state gives 14 spaces, the width of the mapped names.
            Assert.Equal("              ", new LogEntry { pumpState = 3 }.stateStr);
            // 0.00123 is shown with one decimal and a three-digit exponent.
            Assert.Equal("1.2e-003", entry.press1Exp);
            // An unset pressure2 of zero is shown as "---".
            Assert.Equal("---", entry.press2Exp);
            // Voltage and current are stored in tenths: 2305 gives 230.5 and 17 gives 1.7.
            Assert.Equal(230.5, entry.Cvoltage);
            Assert.Equal(1.7, entry.Ccurrent);
            Assert.Equal("14.11.2023 22:13:20", entry.UTCtimeStamp);
        }
    }
}
