// Test helper: a small SNMP v1 agent on a loopback address, port 161, that plays the printer. It
// answers GET for sysDescr, sysObjectID, sysName, hrDeviceDescr.1, sysLocation and (optionally)
// prtGeneralSerialNumber.1, and answers noSuchName for any other OID, as a v1 agent does.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace MeldeBex.Tests
{
    /// <summary>
    /// Serves SNMP v1 GET requests from a fixed table of encoded values. The constructor fills the
    /// table, binds a UDP socket and starts Serve. Serve receives datagrams and hands each one to
    /// Reply on a new thread. Answer parses the message with Items, looks up each OID through
    /// DecodeOid and builds a GetResponse with Tlv. Requests naming more than one OID signal
    /// ListRequests and are held for the configured delay, and disposing closes the socket, which
    /// ends the receive loop.
    /// </summary>
    internal sealed class SnmpResponder : IDisposable
    {
        private readonly UdpClient _udp;
        /// <summary>
        /// Keyed by dotted OID. Each value is a complete tag-length-value element, so Answer can
        /// append it unchanged after the request's OID inside a binding.
        /// </summary>
        private readonly Dictionary<string, byte[]> _values;
        private readonly int _listDelayMs;

        /// <summary>Released once for each GET of several OIDs (the device details) that arrives.</summary>
        public readonly SemaphoreSlim ListRequests = new SemaphoreSlim(0);

        public SnmpResponder(string address, string sysObjectId, bool withSerial = true, int listDelayMs = 0)
        {
            _values = new Dictionary<string, byte[]>
            {
                ["1.3.6.1.2.1.1.1.0"] = Text("Test printer"),
                ["1.3.6.1.2.1.1.2.0"] = Tlv(0x06, EncodeOid(sysObjectId)),
                ["1.3.6.1.2.1.1.5.0"] = Text("Printer-7"),
                ["1.3.6.1.2.1.25.3.2.1.3.1"] = Text("Model 9000"),
                ["1.3.6.1.2.1.1.6.0"] = Text("Room 12"),
            };
            if (withSerial)
            {
                _values["1.3.6.1.2.1.43.5.1.1.17.1"] = Text("SN-4711");
            }
            _listDelayMs = listDelayMs;
            // The port is fixed at 161, so only one responder can bind a given address at a time.
            _udp = new UdpClient(new IPEndPoint(IPAddress.Parse(address), 161));
            new Thread(Serve) { IsBackground = true }.Start();
        }

        /// <summary>
        /// Closing the socket makes the blocking Receive in Serve throw, which ends the serve
        /// thread through its catch blocks.
        /// </summary>
        public void Dispose() => _udp.Close();

        private void Serve()
        {
            try
            {
                while (true)
                {
                    IPEndPoint from = null;
                    byte[] request = _udp.Receive(ref from);
                    // Each request is answered on its own thread, so a delayed answer holds up no other.
                    new Thread(() => Reply(request, from)) { IsBackground = true }.Start();
                }
            }
            catch (ObjectDisposedException)
            {
            }
            catch (SocketException)
            {
            }
        }

        private void Reply(byte[] request, IPEndPoint to)
        {
            try
            {
                byte[] reply = Answer(request);
                // If Dispose has already closed the socket, Send throws ObjectDisposedException,
                // and the catch below drops that late reply.
                _udp.Send(reply, reply.Length, to);
            }
            catch (ObjectDisposedException)
            {
            }
        }

        private byte[] Answer(byte[] request)
        {
            // Items(request)[0] is the outer SEQUENCE, and its content holds three elements.
            var message = Items(Items(request)[0].Content);         // version, community, PDU
            var pdu = Items(message[2].Content);                    // request id, status, index, bindings
            var bindings = Items(pdu[3].Content);
            var answers = new List<byte[]>();
            int errorIndex = 0;
            for (int i = 0; i < bindings.Count; i++)
            {
                var oid = Items(bindings[i].Content)[0];
                if (_values.TryGetValue(DecodeOid(oid.Content), out byte[] value))
                {
                    answers.Add(Tlv(0x30, oid.Raw.Concat(value).ToArray()));
                }
                else if (errorIndex == 0)
                {
                    // The error index is 1-based and records only the first unknown OID: if the
                    // second and third bindings are both unknown, it is 2.
                    errorIndex = i + 1;
                }
            }
            if (bindings.Count > 1)
            {
                // The semaphore is released before the sleep, so a test waiting on ListRequests
                // learns of the request while its reply is still held back.
                ListRequests.Release();
                Thread.Sleep(_listDelayMs);
            }
            // v1: on noSuchName the bindings go back as they came.
            byte[] body = errorIndex == 0 ? answers.SelectMany(a => a).ToArray() : bindings.SelectMany(b => b.Raw).ToArray();
            // 0xA2 is the GetResponse PDU tag. The request id is copied raw so the client can
            // match the reply, and error status 2 is noSuchName.
            byte[] response = Tlv(0xA2, pdu[0].Raw.Concat(Tlv(0x02, new[] { (byte)(errorIndex == 0 ? 0 : 2) }))
                .Concat(Tlv(0x02, new[] { (byte)errorIndex })).Concat(Tlv(0x30, body)).ToArray());
            // Version and community are echoed exactly as they arrived.
            return Tlv(0x30, message[0].Raw.Concat(message[1].Raw).Concat(response).ToArray());
        }

        private static byte[] Text(string value) => Tlv(0x04, Encoding.ASCII.GetBytes(value));

        /// <summary>
        /// Builds a single-byte tag, a BER length and the content. Lengths up to 127 use one byte,
        /// and lengths up to 255 use 0x81 plus one byte. Larger lengths use 0x82 plus two bytes:
        /// 300 (0x012C) gives 0x82 0x01 0x2C.
        /// </summary>
        private static byte[] Tlv(byte tag, byte[] content)
        {
            var stream = new MemoryStream();
            stream.WriteByte(tag);
            if (content.Length > 255)
            {
                stream.WriteByte(0x82);
                stream.WriteByte((byte)(content.Length >> 8));
            }
            else if (content.Length > 127)
            {
                stream.WriteByte(0x81);
            }
            stream.WriteByte((byte)content.Length);
            stream.Write(content, 0, content.Length);
            return stream.ToArray();
        }

        private sealed class Item
        {
            public byte[] Content;
            public byte[] Raw;
        }

        /// <summary>Splits the content of a constructed element into its elements.</summary>
        private static List<Item> Items(byte[] data)
        {
            var items = new List<Item>();
            for (int start = 0, pos = 0; pos < data.Length; start = pos)
            {
                // Assumes single-byte tags. For a long-form length, the low bits give the count of
                // length bytes: 0x81 0x90 gives a header of 3 and a length of 144.
                int length = data[pos + 1], header = 2;
                if (length > 127)
                {
                    header += length & 0x7F;
                    length = 0;
                    for (int i = 2; i < header; i++)
                    {
                        length = (length << 8) | data[pos + i];
                    }
                }
                pos = start + header + length;
                // Content excludes the header, while Raw keeps the whole element so it can be
                // copied into the reply.
                items.Add(new Item { Content = data.Skip(start + header).Take(length).ToArray(), Raw = data.Skip(start).Take(pos - start).ToArray() });
            }
            return items;
        }

        private static byte[] EncodeOid(string dotted)
        {
            ulong[] arcs = dotted.Split('.').Select(ulong.Parse).ToArray();
            var bytes = new List<byte>();
            for (int i = 1; i < arcs.Length; i++)
            {
                // The first two arcs share one subidentifier: for 1.3, that is 1*40+3 = 43.
                ulong sub = i == 1 ? arcs[0] * 40 + arcs[1] : arcs[i];
                var group = new List<byte> { (byte)(sub & 0x7F) };
                // Base 128, with the high bit set on every byte but the last. For example, 311 =
                // 2*128+55 encodes as 0x82 0x37.
                for (sub >>= 7; sub != 0; sub >>= 7)
                {
                    group.Insert(0, (byte)(0x80 | (sub & 0x7F)));
                }
                bytes.AddRange(group);
            }
            return bytes.ToArray();
        }

        private static string DecodeOid(byte[] content)
        {
            var arcs = new List<ulong>();
            ulong sub = 0;
            foreach (byte b in content)
            {
                // Collects seven bits per byte until a byte without the high bit ends the
                // subidentifier.
                sub = (sub << 7) | (b & 0x7Fu);
                if ((b & 0x80) == 0)
                {
                    if (arcs.Count == 0)
                    {
                        // Splits the first subidentifier back into two arcs: 43 gives 1 and 3.
                        // Capping at 2 keeps a first arc of 2 with a large second arc intact, so
                        // 100 gives 2 and 20.
                        arcs.Add(Math.Min(sub / 40, 2));
                        sub -= arcs[0] * 40;
                    }
                    arcs.Add(sub);
                    sub = 0;
                }
            }
            return string.Join(".", arcs);
        }
    }
}
