/*
 * Queries installed software: whether PostScript passthrough is recommended or has an installed
 * trigger, a driver's installed version as a number, and whether a model's required drivers are
 * installed.
 */
namespace SmartStartInterfaces
{
    /// <summary>
    /// Public contract for installed software service 
    /// </summary>
    public interface IInstalledSoftwareSvc
    {
        bool IsPostscriptPassthroughRecommended(IManifestSvc manifest);

        bool HasInstalledPassthroughTrigger(string keyLocation, IManifestSvc manifest);

        ulong GetInstalledVersionAsUlong(string driverId);

        void Reset();

        bool UsesPublishing { get; }

        /// <summary>
        /// Maps each string key to a pair of strings.
        /// </summary>
        System.Collections.Generic.Dictionary<string, System.Tuple<string, string>> GetInstalledObrefenIPPPrintQueueProperties();

        bool CheckIfRequiredDriversInstalled(string ModelName);
    }
}
