namespace VersionAndDate
{
    /// <summary>
    /// The program's version; it must parse as System.Version, since the manifest's
    /// CurrentSmartStartVersion is compared with it.
    /// </summary>
    public static class VersionAndDate
    {
        public const string XABOUT_BOX_VERSION_WO_DATE_STRING = "6.0.0.0";
    }
}
