/*
 * Finds devices on the local IPv4 networks by broadcasting a fixed-layout UDP packet to port 1338
 * from every interface that is up, then decoding the replies. The constructor binds one
 * broadcast-capable UdpClient per local IPv4 address. Receive must start async receives on all of
 * them before SendDiscoveryPacket will send, and EndReceive turns a completed receive into its
 * bytes. parsePacket fills the public fields from a reply, and toBytes packs the same fields into
 * the outgoing buffer. toString and toTable format those fields for display.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Net.NetworkInformation;


namespace SYDERA {
    class SyderaDiscovery {

        /// <summary>
        /// Set only by a Receive call that starts every BeginReceive without an exception.
        /// SendDiscoveryPacket refuses to send until it is true.
        /// </summary>
        private bool receiverSetup;
        private IPEndPoint broadcast;
        
        /// <summary>
        /// Counts the clients the constructor bound, one per address from getIPV4IPs.
        /// </summary>
        int sockCnt;
        List<UdpClient> udpCs;
        /// <summary>
        /// A value of 1 is shown as DHCP on by toString and toTable. Any other value is shown as
        /// off.
        /// </summary>
        public int dhcp;
        /// <summary>
        /// Set by parsePacket when the reply has no gateway and DNS fields, or when the byte after
        /// them is not 2. toTable then shows "N/A (V1)" for the gateway and DNS.
        /// </summary>
        bool v1;
        public short bcc;

        /// <summary>
        /// These five characters become bytes 0 to 4 of every packet built by toBytes.
        /// </summary>
        public char[] sydera = { 'E', 'L', 'Z', 'E', 'T' };
        public char id = 'I';
        public byte[] ip = new byte[4];
        public byte[] sub = new byte[4];
        public byte[] mac = new byte[6];
        public char[] ser = new char[9];
        public byte[] gateway = new byte[4];
        public byte[] dns = new byte[4];
        public char[] ver=new char[20];


        public SyderaDiscovery() {

            udpCs = new List<UdpClient>();
            broadcast = new IPEndPoint(IPAddress.Broadcast, 1338);
            // If no IPv4 interface is up, the list stays empty, and Receive and
            // SendDiscoveryPacket do nothing.
            foreach (IPAddress i in getIPV4IPs()) {
                UdpClient udpC = new UdpClient();
                udpC.EnableBroadcast = true;
                // The client's own socket is replaced with a fresh one so that the reuse,
                // broadcast and no-route options are all set before Bind. Several processes can
                // then share port 1338 on the same address.
                udpC.Client.Close();
                udpC.Client = new Socket(SocketType.Dgram, ProtocolType.Udp);
                udpC.Client.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, true);
                udpC.ExclusiveAddressUse = false;
                udpC.Client.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.Broadcast, 1);
                udpC.Client.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.DontRoute, 1);
                udpC.Client.Bind(new IPEndPoint(i, 1338));
                
                udpCs.Add(udpC);

                sockCnt++;
            }
        }

        public void Receive(AsyncCallback ac) {

            try {
                foreach (UdpClient udpC in udpCs) {
                    // Each client is passed as the async state, so the callback can tell which
                    // interface received. If one BeginReceive throws, the clients after it are
                    // skipped and receiverSetup stays false.
                    udpC.BeginReceive(ac, udpC);
                }

                receiverSetup = true;
            } catch {
                System.Console.WriteLine("Error Socket!");
            }
        }

        public byte[] EndReceive(IAsyncResult res) {

            foreach (UdpClient udpC in udpCs) {
                try {
                    // This end point is only a starting value. EndReceive overwrites it with the
                    // sender's address, which this method then discards. No new receive is started
                    // here, so another Receive call is needed to get the next datagram.
                    IPEndPoint RemoteIPEndPoint = (IPEndPoint)(udpC.Client.LocalEndPoint);

                    // Only the client that began the operation behind res can complete it. The
                    // other clients throw, and the empty catch moves on to the next one.
                    return udpC.EndReceive(res, ref RemoteIPEndPoint);
                }

                catch {
                }
            }

            // An empty array means that no client recognised res.
            return new byte[0];
        }

        public List<IPAddress> getIPV4IPs() {

            List<IPAddress> ips = new List<IPAddress>();

            NetworkInterface[] ni = NetworkInterface.GetAllNetworkInterfaces();

            foreach (NetworkInterface i in ni) {

                // Loopback addresses are not filtered out, so they are included when their
                // interface reports Up.
                if (i.OperationalStatus == OperationalStatus.Up) {

                    IPInterfaceProperties p = i.GetIPProperties();
                    foreach (UnicastIPAddressInformation uipInfo in p.UnicastAddresses) {
                        if (uipInfo.Address.AddressFamily == AddressFamily.InterNetwork) {
                            ips.Add(uipInfo.Address);
                        }
                    }
                }
            }

            return ips;
        }

        public void SendDiscoveryPacket() {
           
            if (!receiverSetup) {
                throw new Exception("Sydera80 Discovery: receive function not set!");
            }

            foreach (UdpClient udpC in udpCs) {
                // One interface that fails to send does not keep the packet from the others.
                try {
                    // Only the first 46 of the 60 buffer bytes go out. That covers the 30 bytes
                    // from the header through the serial, plus the first 16 version bytes.
                    udpC.Send(toBytes(), 46, broadcast);
                }

                catch {
                }
            }
        }

        public void Close() {

            foreach (UdpClient udpC in udpCs) {
                udpC.Close();
            }
        }

        public void parsePacket(byte[] pack, int pos) {

            v1 = false;
            // Reads start at id, so pos should point just past the 5-byte header. The first 25
            // reads have no bounds check, and a packet that ends before them throws
            // IndexOutOfRangeException.
            id = (char)pack[pos++];

            ip[0] = pack[pos++];
            ip[1] = pack[pos++];
            ip[2] = pack[pos++];
            ip[3] = pack[pos++];

            sub[0] = pack[pos++];
            sub[1] = pack[pos++];
            sub[2] = pack[pos++];
            sub[3] = pack[pos++];

            dhcp = pack[pos++];

            mac[0] = pack[pos++];
            mac[1] = pack[pos++];
            mac[2] = pack[pos++];
            mac[3] = pack[pos++];
            mac[4] = pack[pos++];
            mac[5] = pack[pos++];

            ser[0] = (char)pack[pos++];
            ser[1] = (char)pack[pos++];
            ser[2] = (char)pack[pos++];
            ser[3] = (char)pack[pos++];
            ser[4] = (char)pack[pos++];
            ser[5] = (char)pack[pos++];
            ser[6] = (char)pack[pos++];
            ser[7] = (char)pack[pos++];
            ser[8] = (char)pack[pos++];

            // The version copy stops at the end of the packet, but pos still advances by the full
            // 20 bytes.
            for (int i = pos; i < pos + 20; i++) {
                if (i >= pack.Length)
                    break;
                ver[i - pos] = (char)pack[i];
            }

            pos += 20;

             // Worked case with pos 5: after the version field, pos is 50. A 58-byte packet gives
             // 50 + 8 >= 58, so it counts as V1. A 59-byte packet reads the gateway from bytes 50
             // to 53 and the DNS from bytes 54 to 57, then tests byte 58.
             if (pos + 8 >= pack.Length) {
                v1 = true;
                return;
            }

             gateway[0] = pack[pos++];
             gateway[1] = pack[pos++];
             gateway[2] = pack[pos++];
             gateway[3] = pack[pos++];



             dns[0] = pack[pos++];
             dns[1] = pack[pos++];
             dns[2] = pack[pos++];
             dns[3] = pack[pos++];

            if(pack[pos] != 2) {
                 v1=true;
             }

        }

        public byte[] toBytes() {


            // Layout: header at 0 to 4, id at 5, ip at 6 to 9, subnet at 10 to 13, dhcp at 14, mac
            // at 15 to 20, serial at 21 to 29, version at 30 to 49, gateway at 50 to 53 and DNS at
            // 54 to 57. Bytes 58 and 59 stay zero. Casting a char to byte keeps only its low 8
            // bits.
            byte[] islBuf = new byte[60];

            int m = 0;

            for (int i = 0; i < sydera.Length; i++) {
                islBuf[m++] = (byte)sydera[i];
            }

            islBuf[m++] = (byte)id;

            for (int i = 0; i < ip.Length; i++) {
                islBuf[m++] = ip[i];
            }

            for (int i = 0; i < sub.Length; i++) {
                islBuf[m++] = sub[i];
            }

            islBuf[m++] = (byte)dhcp;

            for (int i = 0; i < mac.Length; i++) {
                islBuf[m++] = mac[i];
            }

            for (int i = 0; i < ser.Length; i++) {
                islBuf[m++] = (byte)ser[i];
            }

            for (int i = 0; i < ver.Length; i++) {
                islBuf[m++] = (byte)ver[i];
            }

            for (int i = 0; i < gateway.Length; i++) {
                islBuf[m++] = gateway[i];
            }

            for (int i = 0; i < dns.Length; i++) {
                islBuf[m++] = dns[i];
            }

            return islBuf;

        }

        public string toString() {

            string str = "";

            if (id == 'B') {
                str = "(BM) IP: ";
            }
            else {
                str = "IP: ";
            }
            

            str += ip[0].ToString() + "." + ip[1].ToString() + "." + ip[2].ToString() + "." + ip[3].ToString();
            str += "    SUBNET: ";
            str += sub[0].ToString() + "." + sub[1].ToString() + "." + sub[2].ToString() + "." + sub[3].ToString();
            if (dhcp == 1)
                str += "  (DHCP)  ";

            str += "    MAC: ";
            // Each byte prints as two uppercase hex digits, so a byte of 10 appears as 0A.
            str += mac[0].ToString("X2") + ":" + mac[1].ToString("X2") + ":" + mac[2].ToString("X2") + ":" + mac[3].ToString("X2") + ":" + mac[4].ToString("X2") + ":" + mac[5].ToString("X2");

            str += "    SER: ";
            for (int i = 0; i < ser.Length; i++) {
                str += ser[i].ToString();
            }

            str += "    VER: ";
            for (int i = 0; i < ver.Length; i++) {
                if (ver[i] == 0)
                    break;
                str += ver[i].ToString();
            }
            // The version loop stops at the first NUL, but the serial can still hold NULs. These
            // are removed here, and then one NUL terminator is appended.
            str = str.Replace("\0", "");
            str += '\0';
            

            return str;
        }

        public string[] toTable() {

            // The columns are ip, subnet, gateway, DNS, DHCP, mac, id, version and serial, in that
            // order.
            string[] str = new string[9];

            int j = 0;
            str[j++] = ip[0].ToString() + "." + ip[1].ToString() + "." + ip[2].ToString() + "." + ip[3].ToString();
            str[j++] = sub[0].ToString() + "." + sub[1].ToString() + "." + sub[2].ToString() + "." + sub[3].ToString();
            if (!v1)
                str[j++] = gateway[0].ToString() + "." + gateway[1].ToString() + "." + gateway[2].ToString() + "." + gateway[3].ToString();
            else
                str[j++] = "N/A (V1)";
            if (!v1)
                str[j++] = dns[0].ToString() + "." + dns[1].ToString() + "." + dns[2].ToString() + "." + dns[3].ToString();
            else
                str[j++] = "N/A (V1)";
            if (dhcp == 1)
                str[j++] = "On";
            else
                str[j++] = "Off";
            str[j++] = mac[0].ToString("X2") + ":" + mac[1].ToString("X2") + ":" + mac[2].ToString("X2") + ":" + mac[3].ToString("X2") + ":" + mac[4].ToString("X2") + ":" + mac[5].ToString("X2");
            str[j++] = id.ToString();
            for (int i = 0; i < ver.Length; i++) {
                if (ver[i] == 0)
                    break;
                // If ver[0] is NUL, nothing is appended and this column stays null rather than
                // empty.
                str[j] += ver[i].ToString();
            }
            j++;
            // All nine serial characters are appended, NULs included.
            for (int i = 0; i < ser.Length; i++) {
                str[j] += ser[i].ToString();
            }

            return str;
        }


        public short calcBCC(byte[] message) {
            short bcc;

            bcc = message[0];

            // XORs bytes 0 to 57, which are exactly the bytes toBytes fills. Because each step
            // combines single bytes, the result always stays between 0 and 255.
            for (int i = 1; i < 58; i++) {
                bcc ^= message[i];
            }

            return bcc;
        }

        public void setBCC() {

            bcc = calcBCC(toBytes());
        }
    }
}
