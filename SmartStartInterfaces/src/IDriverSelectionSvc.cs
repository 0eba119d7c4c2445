using System.Collections.Generic;

namespace SmartStartInterfaces
{
    /// <summary>
    /// Public contract for driver selection service 
    /// </summary>
    public interface IDriverSelectionSvc
    {
        /// <summary>
        /// Initialize the subsystem
        /// </summary>
        /// <returns>Indicator of successful initialization</returns>
        bool Initialize();
 

        /// <summary>
        /// Method to choose the appropriate driver given the current environment and 
        /// list of possible supported drivers.
        /// </summary>
        /// <param name="printer">the printer</param>
        /// <returns>Selected driver info</returns>
        IDriverItem ChooseDriver(IPrinterItem printer);


        /// <summary>
        /// Extract the list of installation selections from the IPrinterItem and with the current
        /// connection type and system resources available select an appropriate set of pdl/version to 
        /// use for installation.
        /// </summary>
        IInstallationData GetDefaultInstallationData(IInstallationItem installationItem);

        /// <summary>
        /// Extra drivers installed alongside the chosen driver, looked up by driver name.
        /// </summary>
        IEnumerable<IDriverItem> GetExtraDrivers(IPrinterItem printer, string driverName);


        /// <summary>
        /// Given the printer model and testing parameters select set of possible drivers
        /// to utilize
        /// </summary>
        /// <param name="printer">Description of the printer</param>
        /// <returns>List of valid drivers</returns>
        IEnumerable<IDriverItem> GetPossibleDrivers(IPrinterItem printer);


        /// <summary>
        /// Given the installation item, validate the selection of pdl/version with current environment and installation
        /// mode This will evolve in the future as installation becomes more complex.
        /// </summary>
        IDriverItem SelectChosenDriver(IInstallationItem installationItem);
    }
}
