using System.Collections.Generic;
using System.Xml.Linq;

namespace SmartStartInterfaces
{
    /// <summary>
    /// Defines the telemetry system and the expected data points so they can be swapped out
    /// similar to CmdLineParser and UserPreferenceService
    /// Can also be used in the future to plug in another analytics data collection system.
    /// Interface adheres to Application Insights way of doing records using Events, Traces, Exceptions etc.
    /// </summary>
    public interface ITelemetry
    {
        /// <summary>
        /// Records one event; properties and metrics are optional and may be null.
        /// </summary>
        void TrackEvent(
            string eventType,
            Dictionary<string, string> properties = null,
            Dictionary<string, double> metrics = null);
            
        /// <summary>
        /// Flushes all telemetry to disk and close channel.
        /// Destructor only executes on app exit.
        /// </summary>
        void Flush();
        /// <summary>
        /// Id that stays the same for the installation; SessionID changes with each run.
        /// </summary>
        string InstallationID { get; }
        string SessionID { get; set; }
        string ApplicationName { get; set; }
        string ApplicationVersion { get; set; }
        /// <summary>
        /// Key selected from the Constants telemetry keys.
        /// </summary>
        string InstrumentationKey { get; }
        /// <summary>
        /// Context data sent with the events.
        /// </summary>
        XElement Context { get; set; }
    }
}
