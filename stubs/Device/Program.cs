// Stand-in for the vacuum-pump controller ("the device"), which is not rebuilt here. It serves
// the files of FOLDER over HTTP on ADDRESS, port 80, and answers discovery requests on UDP port
// 1338 with ADDRESS, the mask and MAC of its interface, and the serial and firmware of
// FOLDER/!sysInfo.
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace Device
{
    public class Program
    {
        public static int Main(string[] args)
        {
            if (args.Length != 2)
            {
                Console.Error.WriteLine("usage: dotnet run --project stubs/Device -- FOLDER ADDRESS");
                return 2;
            }
            string folder = args[0];
            IPAddress address = IPAddress.Parse(args[1]);
            NetworkInterface ni = NetworkInterface.GetAllNetworkInterfaces().FirstOrDefault(
                i => i.GetIPProperties().UnicastAddresses.Any(u => u.Address.Equals(address)));
            if (ni == null)
            {
                Console.Error.WriteLine("No interface holds " + address);
                return 2;
            }
            byte[] mask = ni.GetIPProperties().UnicastAddresses.First(u => u.Address.Equals(address)).IPv4Mask.GetAddressBytes();
            byte[] mac = ni.GetPhysicalAddress().GetAddressBytes();

            new Thread(() => AnswerDiscovery(folder, address, mask, mac)) { IsBackground = true }.Start();
            ServeFiles(folder, address);
            return 0;
        }

        /// <summary>
        /// GET /NAME answers with the bytes of FOLDER/NAME, or 404 where there is no such file.
        /// </summary>
        private static void ServeFiles(string folder, IPAddress address)
        {
            HttpListener listener = new HttpListener();
            listener.Prefixes.Add("http://" + address + ":80/");
            listener.Start();
            Console.WriteLine("Serving " + folder + " on http://" + address + "/ and discovery on UDP 1338");
            while (true)
            {
                HttpListenerContext context = listener.GetContext();
                string file = Path.Combine(folder, context.Request.Url.AbsolutePath.TrimStart('/'));
                if (File.Exists(file))
                {
                    byte[] body = File.ReadAllBytes(file);
                    context.Response.ContentLength64 = body.Length;
                    context.Response.OutputStream.Write(body, 0, body.Length);
                }
                else
                {
                    context.Response.StatusCode = 404;
                }
                context.Response.Close();
            }
        }

        /// <summary>
        /// Bound to any address, as a broadcast reaches only such a socket. Each request ('I' at
        /// byte 5) gets a reply ('A' at byte 5) laid out as SyderaDiscovery.parsePacket reads it.
        /// </summary>
        private static void AnswerDiscovery(string folder, IPAddress address, byte[] mask, byte[] mac)
        {
            UdpClient udp = new UdpClient();
            udp.Client.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, true);
            udp.Client.Bind(new IPEndPoint(IPAddress.Any, 1338));
            while (true)
            {
                IPEndPoint sender = null;
                byte[] request = udp.Receive(ref sender);
                if (request.Length <= 5 || request[5] != 'I')
                    continue;
                string[] sysInfo = File.ReadAllText(Path.Combine(folder, "!sysInfo")).Split('|');
                // Header 0-4 as in the request, id 5, ip 6-9, subnet 10-13, dhcp 14 (0), mac
                // 15-20, serial 21-29, version 30-49, gateway 50-53 and dns 54-57 (0.0.0.0), and
                // the marker 2 at 58.
                byte[] reply = new byte[59];
                Array.Copy(request, reply, 5);
                reply[5] = (byte)'A';
                address.GetAddressBytes().CopyTo(reply, 6);
                mask.CopyTo(reply, 10);
                Array.Copy(mac, 0, reply, 15, Math.Min(mac.Length, 6));
                Field(sysInfo[1], 9).CopyTo(reply, 21);
                Field(sysInfo[0], 20).CopyTo(reply, 30);
                reply[58] = 2;
                udp.Send(reply, reply.Length, sender);
            }
        }

        /// <summary>
        /// The text's ASCII bytes, cut or NUL-padded to length.
        /// </summary>
        private static byte[] Field(string text, int length)
        {
            byte[] field = new byte[length];
            byte[] bytes = Encoding.ASCII.GetBytes(text);
            Array.Copy(bytes, field, Math.Min(bytes.Length, length));
            return field;
        }
    }
}
