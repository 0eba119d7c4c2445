namespace MiviRa
{
    /// <summary>
    /// IPV_NOT_DETECTED is also the default value of a new field.
    /// </summary>
    public enum IP_Version
    {
        IPV_NOT_DETECTED = 0,  // Not yet detected by OS
        IPV_4 = 1,  // IP V4 Address
        IPV_6 = 2,  // IP V6 Address
    }
}
