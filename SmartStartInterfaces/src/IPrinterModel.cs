/*
 * One printer model as the loaded manifest describes it: name, USB identifiers, small and large
 * graphics, recommended PDL and platform, scan manager, the SNMP sysObjectIds it matches and its
 * drivers.
 */
using System.Collections.Generic;

namespace SmartStartInterfaces
{
    public interface IPrinterModel
    {
        string Name { get; }

        string USBProductId { get; }
        string USBVendor { get; }
        string USBPnpId { get; }

        string GraphicSmall { get; }

        string GraphicLarge { get; }

        /// <summary>
        /// The recommended pdl
        /// </summary>
        PDL RecommendedPdl { get; }

        /// <summary>
        /// WhatPlatformVersion is most recommended for install
        /// </summary>
        PlatformVersion RecommendedPlatform { get; }

        string ScanManager { get; }

        IEnumerable<string> SysObjectIds { get; }

        IEnumerable<IDriverItem> Drivers { get; }
    }
}
