namespace SmartStartInterfaces
{
    /// <summary>
    /// Defines public contract on access to the mobile device manifest
    /// </summary>
    public interface IManifestResult
    {
        /// <summary>
        /// Success of Xml manifest operation
        /// </summary>
        ManifestSuccess Result { get; set; }

        /// <summary>
        /// Message that describes the success state of the Xml manifest operation
        /// </summary>
        string DebugText { get; set; }           

    }
}
