/*
 * What a printer can take at install: PostScript, scan and scan-to support, whether it is only a
 * V3 GPD, and its V3 and V4 data.
 */
namespace SmartStartInterfaces
{
    public interface IInstallationCapabilitiesData
    {
        /// <summary>
        /// Indicates printer capability to receive postscript.
        /// </summary>
        bool DoesDeviceSupportPS { get; }
        bool IsOnlyV3GPD { get; }

        bool IsScanSupported { get; }

        bool IsScanToSupported { get; }

        IPlatformVersionData V3Data { get; }

        IPlatformVersionData V4Data { get; }
    }
}
