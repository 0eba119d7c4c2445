// Plain stand-in for the maker's marketing service (device title, text, image and membership),
// which is not part of the program and is not rebuilt: it gives only the manifest's eConcierge
// link for the device and fetches nothing. Compiled into MeldeBexModel.
namespace MeldeBex.Model
{
    /// <summary>
    /// The marketing link of the manifest's eConcierge template for a device. The maker's marketing
    /// service is not part of the program, so no title, text or image is fetched and the device does
    /// not count as a member.
    /// </summary>
    public class DeviceMarketing : IDeviceMarketing
    {
        public bool IsMarketingInformationReady { get; private set; }
        public bool IsMemberOfeConcierge { get; private set; }
        public bool IsRegistered { get; private set; }
        public string MarketingTitle { get; private set; }
        public string MarketingText { get; private set; }
        public string MarketingImage { get; private set; }
        public string MarketingUri { get; private set; }

        public void Initialize(string uriTemplate, string serialNumber, string locale)
        {
            MarketingUri = string.IsNullOrEmpty(uriTemplate) ? null : string.Format(uriTemplate, serialNumber, locale);
            IsMarketingInformationReady = true;
        }

        public void WaitUntilMarketingInformationReady()
        {
        }
    }
}
