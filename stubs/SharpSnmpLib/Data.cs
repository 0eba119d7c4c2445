// Stands in for the Lextm.SharpSnmpLib package, which is not served: the SNMP data types that
// MiviRa uses (version, community string, OID, variable binding, exception).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;

namespace Lextm.SharpSnmpLib
{
    public enum VersionCode
    {
        V1 = 0
    }

    /// <summary>A value carried in a variable binding; ToString gives its text.</summary>
    public interface ISnmpData
    {
    }

    public sealed class OctetString : ISnmpData
    {
        private readonly byte[] _raw;

        public OctetString(string text)
        {
            _raw = Encoding.UTF8.GetBytes(text ?? string.Empty);
        }

        internal OctetString(byte[] raw)
        {
            _raw = raw;
        }

        internal byte[] GetRaw() => _raw;

        public override string ToString() => Encoding.UTF8.GetString(_raw);
    }

    public sealed class ObjectIdentifier : ISnmpData
    {
        private readonly ulong[] _arcs;

        public ObjectIdentifier(string dotted)
        {
            _arcs = (dotted ?? string.Empty).Trim().TrimStart('.').Split('.')
                .Select(a => ulong.Parse(a, NumberStyles.None, CultureInfo.InvariantCulture)).ToArray();
            if (_arcs.Length < 2 || _arcs[0] > 2 || (_arcs[0] < 2 && _arcs[1] >= 40))
            {
                throw new ArgumentException("Not an object identifier: " + dotted);
            }
        }

        internal ObjectIdentifier(ulong[] arcs)
        {
            _arcs = arcs;
        }

        internal ulong[] Arcs => _arcs;

        public override string ToString() => string.Join(".", _arcs);
    }

    /// <summary>Any other value an agent returns: integers, counters, addresses, NULL and the
    /// v2 exception values, held as text.</summary>
    internal sealed class SnmpValue : ISnmpData
    {
        private readonly string _text;

        internal SnmpValue(string text)
        {
            _text = text;
        }

        public override string ToString() => _text;
    }

    public sealed class Variable
    {
        internal static readonly ISnmpData Null = new SnmpValue("Null");

        public Variable(ObjectIdentifier id) : this(id, Null)
        {
        }

        internal Variable(ObjectIdentifier id, ISnmpData data)
        {
            Id = id ?? throw new ArgumentNullException(nameof(id));
            Data = data;
        }

        internal ObjectIdentifier Id { get; }

        public ISnmpData Data { get; }
    }

    public class SnmpException : Exception
    {
        public SnmpException(string message) : base(message)
        {
        }
    }
}
