/*
 * Holds the SNMP OIDs that discovery queries, along with a simple struct pairing an OID with its
 * value.
 */
namespace MiviRa.Discover
{
    struct SimpleOID
    {
        public string oid;
        public string data;
    }
    static class SnmpConstants
    {
        public const int SNMP_OID_MAX_LENGTH = 80;
        /// <summary>
        /// The standard MIB-II sysObjectID, queried first to decide whether a host counts as a
        /// matching printer.
        /// </summary>
        public const string SNMP_PING_OID = "1.3.6.1.2.1.1.2.0";
        public const string SNMP_IS_PRINTER = "1.3.6.1.2.1.43";
        /// <summary>
        /// A device's sysObjectID must begin with this prefix followed by a dot to be reported.
        /// </summary>
        public const string SNMP_IS_TALRIRA_PRINTER = "1.3.6.1.4.1.253";
        public const string SNMP_GENERIC_RESOURCE_ROOT = "1.3.6.1.4.1.253.8.57.3.1.1";
        public const string SNMP_GENINDEXED_STRING_ROOT = "1.3.6.1.4.1.253.8.51.5.1.1.4";
        public const string SNMP_DEVICE_NAME = "1.3.6.1.2.1.1.5.0";
        public const string SNMP_PRODUCT_NAME = "1.3.6.1.2.1.25.3.2.1.3.1";
        public const string SNMP_LOCATION = "1.3.6.1.2.1.1.6.0";
        public const string SNMP_SERIAL_NO = "1.3.6.1.2.1.43.5.1.1.17.1";
    }
}
