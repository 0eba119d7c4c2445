/*
 * Marketing details for a device card, set up from a URI template, serial number and locale, with
 * a readiness flag and a wait method.
 */
namespace SmartStartInterfaces
{
    public interface IDeviceMarketing
    {
        bool IsMarketingInformationReady { get; }
        bool IsMemberOfeConcierge { get; }
        bool IsRegistered { get; }
        string MarketingTitle { get; }
        string MarketingText { get; }
        string MarketingImage { get; }
        string MarketingUri { get; }
        void Initialize(string uriTemplate, string serialNumber, string locale);
        void WaitUntilMarketingInformationReady();
    }
}
