/*
 * Describes an app package to sideload: name, certificate path and thumbprint, package path,
 * version, minimum build and remove-old flag.
 */
using System;

namespace SmartStartInterfaces
{
    public interface ISideloadApp
    {
        string Name { get; set; }

        string CertificatePath { get; set; }

        string Thumbprint { get; set; }

        string PackagePath { get; set; }

        Version AppVersion { get; set; }

        int MinBuild { get; set; }

        bool RemoveOld { get; set; }
    }
}
