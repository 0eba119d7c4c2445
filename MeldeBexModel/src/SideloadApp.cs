/*
 * Settable values describing an app package: package and certificate paths, thumbprint, app
 * version, minimum build number and a RemoveOld flag.
 */
using System;

namespace MeldeBex.Model
{
    public class SideloadApp : ISideloadApp
    {
        public string Name { get; set; }
        public string PackagePath { get; set; }
        public string Thumbprint { get; set; }
        public string CertificatePath { get; set; }
        public Version AppVersion { get; set; }
        public int MinBuild { get; set; }
        public bool RemoveOld { get; set; }
    }
}
