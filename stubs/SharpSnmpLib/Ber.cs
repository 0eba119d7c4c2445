// Stands in for the Lextm.SharpSnmpLib package, which is not served: BER encoding and decoding of
// SNMP v1 GET requests and responses (RFC 1157 message layout, X.690 basic encoding rules).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Net;

namespace Lextm.SharpSnmpLib
{
    /// <summary>A decoded GetResponse PDU.</summary>
    internal sealed class Response
    {
        internal int RequestId;
        internal int ErrorStatus;
        internal int ErrorIndex;
        internal IList<Variable> Variables;
        internal IPEndPoint Sender;
    }

    internal static class Ber
    {
        private const byte Integer = 0x02, OctetStr = 0x04, Null = 0x05, Oid = 0x06, Sequence = 0x30;
        private const byte GetRequest = 0xA0, GetResponse = 0xA2;

        internal static byte[] EncodeGet(VersionCode version, int requestId, OctetString community, IList<Variable> variables)
        {
            var bindings = new MemoryStream();
            foreach (Variable v in variables)
            {
                Write(bindings, Sequence, Join(Tlv(Oid, EncodeOid(v.Id.Arcs)), Tlv(Null, new byte[0])));
            }
            byte[] pdu = Tlv(GetRequest, Join(Tlv(Integer, EncodeInteger(requestId)), Tlv(Integer, EncodeInteger(0)),
                Tlv(Integer, EncodeInteger(0)), Tlv(Sequence, bindings.ToArray())));
            return Tlv(Sequence, Join(Tlv(Integer, EncodeInteger((int)version)), Tlv(OctetStr, community.GetRaw()), pdu));
        }

        /// <summary>Returns null for anything that is not a well-formed v1 GetResponse.</summary>
        internal static Response DecodeResponse(byte[] buffer, int length)
        {
            try
            {
                var message = new Reader(buffer, 0, length).Enter(Sequence);
                message.ReadInteger();
                message.Read(OctetStr);
                var pdu = message.Enter(GetResponse);
                var response = new Response
                {
                    RequestId = (int)pdu.ReadInteger(),
                    ErrorStatus = (int)pdu.ReadInteger(),
                    ErrorIndex = (int)pdu.ReadInteger(),
                    Variables = new List<Variable>()
                };
                var bindings = pdu.Enter(Sequence);
                while (!bindings.AtEnd)
                {
                    var binding = bindings.Enter(Sequence);
                    var id = new ObjectIdentifier(DecodeOid(binding.Read(Oid)));
                    byte[] content = binding.Read(out byte tag);
                    response.Variables.Add(new Variable(id, DecodeValue(tag, content)));
                }
                return response;
            }
            catch (SnmpException)
            {
                return null;
            }
        }

        private static ISnmpData DecodeValue(byte tag, byte[] content)
        {
            switch (tag)
            {
                case OctetStr: return new OctetString(content);
                case Oid: return new ObjectIdentifier(DecodeOid(content));
                // Numbers, addresses and the three exception tags become text SnmpValue objects
                // here, unlike SharpSnmpLib, which gives typed values such as Integer32,
                // Counter32, TimeTicks, IP and NoSuchObject.
                case Integer: return new SnmpValue(DecodeInteger(content).ToString(CultureInfo.InvariantCulture));
                case Null: return Variable.Null;
                case 0x40: return new SnmpValue(content.Length == 4 ? new IPAddress(content).ToString() : Hex(content));
                case 0x41: // Counter32
                case 0x42: // Gauge32
                case 0x43: // TimeTicks
                case 0x46: // Counter64
                    return new SnmpValue(DecodeUnsigned(content).ToString(CultureInfo.InvariantCulture));
                case 0x80: return new SnmpValue("NoSuchObject");
                case 0x81: return new SnmpValue("NoSuchInstance");
                case 0x82: return new SnmpValue("EndOfMibView");
                default: return new SnmpValue(Hex(content));
            }
        }

        private static string Hex(byte[] content) => BitConverter.ToString(content).Replace('-', ' ');

        private static byte[] Tlv(byte tag, byte[] content)
        {
            var stream = new MemoryStream();
            Write(stream, tag, content);
            return stream.ToArray();
        }

        private static void Write(MemoryStream stream, byte tag, byte[] content)
        {
            stream.WriteByte(tag);
            if (content.Length < 0x80)
            {
                stream.WriteByte((byte)content.Length);
            }
            else
            {
                byte[] length = BitConverter.GetBytes(content.Length);
                Array.Reverse(length);
                int skip = 0;
                while (length[skip] == 0)
                {
                    skip++;
                }
                stream.WriteByte((byte)(0x80 | (4 - skip)));
                stream.Write(length, skip, 4 - skip);
            }
            stream.Write(content, 0, content.Length);
        }

        private static byte[] Join(params byte[][] parts)
        {
            var stream = new MemoryStream();
            foreach (byte[] part in parts)
            {
                stream.Write(part, 0, part.Length);
            }
            return stream.ToArray();
        }

        /// <summary>Two's complement, big-endian, in the fewest bytes.</summary>
        private static byte[] EncodeInteger(long value)
        {
            var bytes = new List<byte>();
            do
            {
                bytes.Insert(0, (byte)value);
                value >>= 8;
            }
            while (!((value == 0 && (bytes[0] & 0x80) == 0) || (value == -1 && (bytes[0] & 0x80) != 0)));
            return bytes.ToArray();
        }

        private static long DecodeInteger(byte[] content)
        {
            if (content.Length == 0 || content.Length > 8)
            {
                throw new SnmpException("Bad integer length " + content.Length);
            }
            long value = (sbyte)content[0];
            for (int i = 1; i < content.Length; i++)
            {
                value = value * 256 + content[i];
            }
            return value;
        }

        private static ulong DecodeUnsigned(byte[] content)
        {
            if (content.Length == 0 || content.Length > 9 || (content.Length == 9 && content[0] != 0))
            {
                throw new SnmpException("Bad unsigned length " + content.Length);
            }
            ulong value = 0;
            foreach (byte b in content)
            {
                value = (value << 8) | b;
            }
            return value;
        }

        /// <summary>The first two arcs share one subidentifier (40 * first + second); each
        /// subidentifier is base 128, high bit set on all but its last byte.</summary>
        private static byte[] EncodeOid(ulong[] arcs)
        {
            var stream = new MemoryStream();
            for (int i = 1; i < arcs.Length; i++)
            {
                ulong sub = i == 1 ? arcs[0] * 40 + arcs[1] : arcs[i];
                var groups = new Stack<byte>();
                groups.Push((byte)(sub & 0x7F));
                while ((sub >>= 7) != 0)
                {
                    groups.Push((byte)(0x80 | (sub & 0x7F)));
                }
                while (groups.Count > 0)
                {
                    stream.WriteByte(groups.Pop());
                }
            }
            return stream.ToArray();
        }

        private static ulong[] DecodeOid(byte[] content)
        {
            var arcs = new List<ulong>();
            ulong sub = 0;
            for (int i = 0; i < content.Length; i++)
            {
                if (sub > (ulong.MaxValue >> 7))
                {
                    throw new SnmpException("Object identifier arc too large");
                }
                sub = (sub << 7) | (content[i] & 0x7Fu);
                if ((content[i] & 0x80) != 0)
                {
                    continue;
                }
                if (arcs.Count == 0)
                {
                    ulong first = Math.Min(sub / 40, 2);
                    arcs.Add(first);
                    arcs.Add(sub - first * 40);
                }
                else
                {
                    arcs.Add(sub);
                }
                sub = 0;
            }
            if (arcs.Count == 0 || (content[content.Length - 1] & 0x80) != 0)
            {
                throw new SnmpException("Bad object identifier");
            }
            return arcs.ToArray();
        }

        /// <summary>Reads TLV elements from a slice of a buffer, checking every length against
        /// the slice.</summary>
        private sealed class Reader
        {
            private readonly byte[] _buffer;
            private readonly int _end;
            private int _position;

            internal Reader(byte[] buffer, int start, int end)
            {
                _buffer = buffer;
                _position = start;
                _end = end;
            }

            internal bool AtEnd => _position >= _end;

            internal Reader Enter(byte expected)
            {
                int start = Header(expected, out int length);
                _position = start + length;
                return new Reader(_buffer, start, start + length);
            }

            internal byte[] Read(byte expected)
            {
                int start = Header(expected, out int length);
                _position = start + length;
                byte[] content = new byte[length];
                Array.Copy(_buffer, start, content, 0, length);
                return content;
            }

            internal byte[] Read(out byte tag)
            {
                tag = Peek();
                return Read(tag);
            }

            internal long ReadInteger() => DecodeInteger(Read(Integer));

            private byte Peek()
            {
                if (AtEnd)
                {
                    throw new SnmpException("Truncated message");
                }
                return _buffer[_position];
            }

            private int Header(byte expected, out int length)
            {
                if (Peek() != expected)
                {
                    throw new SnmpException(string.Format("Tag 0x{0:X2} where 0x{1:X2} was expected", _buffer[_position], expected));
                }
                int position = _position + 1;
                if (position >= _end)
                {
                    throw new SnmpException("Truncated length");
                }
                int first = _buffer[position++];
                if (first < 0x80)
                {
                    length = first;
                }
                else
                {
                    int count = first & 0x7F;
                    if (count == 0 || count > 3 || position + count > _end)
                    {
                        throw new SnmpException("Unsupported length form");
                    }
                    length = 0;
                    for (int i = 0; i < count; i++)
                    {
                        length = (length << 8) | _buffer[position++];
                    }
                }
                if (length > _end - position)
                {
                    throw new SnmpException("Length past the end of the message");
                }
                return position;
            }
        }
    }
}
