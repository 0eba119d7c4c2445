using System.Collections.Generic;

namespace SmartStartInterfaces
{
    /// <summary>
    /// PDL options for one platform version, V3 or V4.
    /// </summary>
    public interface IPlatformVersionData
    {
        /// <summary>
        /// DefaultPDL is the preferred PDL to install if available (RenderingMode, 
        /// Xml Manifest).
        /// </summary>
        PDL DefaultPDL { get; }

        /// <summary>
        /// PDLs the platform version supports; DefaultPDL should be one of them.
        /// </summary>
        List<PDL> SupportedPDLs { get; }
    }
}
