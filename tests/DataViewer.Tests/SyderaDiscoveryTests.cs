/*
 * Tests SyderaDiscovery on replies laid out the way devices send them. The tests parse a reply
 * into fields, read them back through toTable and toString, rebuild the bytes with toBytes, and
 * check the XOR checksum.
 */
using System;
using System.Linq;
using System.Text;
using SYDERA;
using Xunit;

namespace DataViewer.Tests
{
    public class SyderaDiscoveryTests
    {
        /// <summary>
        /// A reply as a device sends it: header, 'A', ip, subnet, dhcp, mac, serial, version, and
        /// when full, gateway, dns and the marker byte 2.
        /// </summary>
        private static byte[] Reply(bool full)
        {
            // These six bytes are the five header bytes plus the id 'A' at byte 5, which toTable
            // shows in column 6.
            byte[] head = Encoding.ASCII.GetBytes("ELZETA");
            // In order: ip, subnet mask, dhcp flag 1 (shown as "On"), then the six MAC bytes.
            byte[] fields = { 192, 168, 1, 20, 255, 255, 255, 0, 1, 0x00, 0x1A, 0x2B, 0x3C, 0x4D, 0x5E };
            byte[] serial = Encoding.ASCII.GetBytes("123456789");
            // The version field is 20 bytes, NUL-padded after "V2.01".
            byte[] version = new byte[20];
            Encoding.ASCII.GetBytes("V2.01").CopyTo(version, 0);
            // A short reply is 50 bytes. The nine tail bytes make a full reply 59, the last being
            // the marker 2.
            byte[] tail = full ? new byte[] { 192, 168, 1, 1, 8, 8, 8, 8, 2 } : new byte[0];
            return head.Concat(fields).Concat(serial).Concat(version).Concat(tail).ToArray();
        }

        [Fact]
        public void FullReplyIsReadIntoTheTable()
        {
            SyderaDiscovery discovery = new SyderaDiscovery();
            discovery.parsePacket(Reply(true), 5);

            Assert.Equal(new[] { "192.168.1.20", "255.255.255.0", "192.168.1.1", "8.8.8.8", "On",
                "00:1A:2B:3C:4D:5E", "A", "V2.01", "123456789" }, discovery.toTable());
        }

        [Fact]
        public void ShortReplyIsReadAsV1UntilAFullReply()
        {
            SyderaDiscovery discovery = new SyderaDiscovery();
            discovery.parsePacket(Reply(false), 5);

            string[] table = discovery.toTable();
            Assert.Equal("192.168.1.20", table[0]);
            // Without the tail, gateway and dns are shown as "N/A (V1)".
            Assert.Equal("N/A (V1)", table[2]);
            Assert.Equal("N/A (V1)", table[3]);
            Assert.Equal("123456789", table[8]);

            // A later full reply on the same object replaces the V1 placeholders.
            discovery.parsePacket(Reply(true), 5);
            Assert.Equal("192.168.1.1", discovery.toTable()[2]);
        }

        [Fact]
        public void ToBytesPlacesEachField()
        {
            SyderaDiscovery discovery = new SyderaDiscovery();
            discovery.parsePacket(Reply(true), 5);
            byte[] bytes = discovery.toBytes();

            // The first 58 bytes match the reply, but bytes 58 and 59 come out zero, not the
            // marker.
            Assert.Equal(60, bytes.Length);
            Assert.Equal("ELZETA", Encoding.ASCII.GetString(bytes, 0, 6));
            Assert.Equal(Reply(true).Take(58), bytes.Take(58));
            Assert.Equal(new byte[] { 0, 0 }, bytes.Skip(58));
        }

        [Fact]
        public void CalcBCCXorsTheFirst58Bytes()
        {
            byte[] message = new byte[60];
            // 0x0F XOR 0xF1 gives 0xFE. Bytes 58 and 59 are 0xFF and would change the result if
            // they were included.
            message[0] = 0x0F;
            message[57] = 0xF1;
            message[58] = 0xFF;
            message[59] = 0xFF;

            Assert.Equal((short)0xFE, new SyderaDiscovery().calcBCC(message));
        }

        [Fact]
        public void ToStringMarksBootModeReplies()
        {
            SyderaDiscovery discovery = new SyderaDiscovery();
            discovery.parsePacket(Reply(true), 5);
            Assert.StartsWith("IP: 192.168.1.20    SUBNET: 255.255.255.0  (DHCP)      MAC: 00:1A:2B:3C:4D:5E    SER: 123456789    VER: V2.01", discovery.toString());

            // An id of 'B' makes toString start with "(BM) ".
            discovery.id = 'B';
            Assert.StartsWith("(BM) IP: 192.168.1.20", discovery.toString());
        }
    }
}
