/*
 * Lists four installed-driver outcomes: no supported type, V3 only, V4 only, or both.
 */
namespace SmartStartInterfaces
{
    public enum InstalledDriverTypes
    {
        NO_SUPPORTED_TYPE_FOUND,
        V3_ONLY_INSTALLED,
        V4_ONLY_INSTALLED,
        BOTH_V3_V4_INSTALLED
    }
}
