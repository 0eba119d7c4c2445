/*
 * Scan manager details: name, connect-scan arguments and key, required version and x86 and x64
 * drivers.
 */
using System;

namespace SmartStartInterfaces
{
    public interface IScanManagerInfo
    {
        string Name { get; }

        string ConnectScanQueryArguments { get; }

        string ConnectScanAddArguments { get; }

        Version VersionRequired { get; }

        string ConnectScanKey { get; }

        string X86Driver { get; }

        string X64Driver { get; }
    }
}
