/*
 * Wraps one Telemetry client behind ITelemetry: the constructor creates and labels it, the
 * properties read and write straight through to it, TrackEvent sends events and Flush pushes them
 * out. Each step logs through the ILogEvent taken from the service provider. Exceptions in the
 * constructor, TrackEvent and Flush are caught and logged, not passed on to the caller. Setup can
 * fail and leave no client, so TrackEvent and Flush check for one before using it.
 */
using Obrefen.Telemetry;
using System;
using System.Collections.Generic;
using System.Xml.Linq;
using System.Windows.Threading;
using VersionAndDate;

namespace MeldeBex.Model
{
    public class TelemetrySvc : ITelemetry
    {
        /// <summary>
        /// Created once in the constructor and never replaced; it stays null when construction
        /// threw, and TrackEvent then logs "Null telemetry" instead of sending.
        /// </summary>
        private Telemetry _telemetry;
        private ILogEvent log;

        public string SessionID { get => _telemetry.SessionID; set => _telemetry.SessionID = value; }
        public string OperatingSystemOverride { get => _telemetry.OperatingSystemOverride; set => _telemetry.OperatingSystemOverride = value; }
        public string OperatingSystemBuildOverride { get => _telemetry.OperatingSystemBuildOverride; set => _telemetry.OperatingSystemBuildOverride = value; }
        public string OperatingSystemVersionOverride { get => _telemetry.OperatingSystemVersionOverride; set => _telemetry.OperatingSystemVersionOverride = value; }
        public string OperatingSystemPlaceOverride { get => _telemetry.OperatingSystemPlaceOverride; set => _telemetry.OperatingSystemPlaceOverride = value; }
        public string ArchOverride { get => _telemetry.ArchOverride; set => _telemetry.ArchOverride = value; }
        public string OperatingSystemLangOverride { get => _telemetry.OperatingSystemLangOverride; set => _telemetry.OperatingSystemLangOverride = value; }
        public string ApplicationVersion { get => _telemetry.ApplicationVersion; set => _telemetry.ApplicationVersion = value; }
        public string ApplicationName { get => _telemetry.ApplicationName; set => _telemetry.ApplicationName = value; }
        public string InstallationID { get => _telemetry.InstallationID; set => _telemetry.InstallationID = value; }
        public string OperatorId { get => _telemetry.OperatorId; set => _telemetry.OperatorId = value; }
        /// <summary>
        /// Read only, and read again by TrackEvent on every event to decide the Production flag.
        /// </summary>
        public string InstrumentationKey => _telemetry.InstrumentationKey;
        public XElement Context { get => _telemetry?.Context; set { if (_telemetry != null) _telemetry.Context = value; } }

        /// <summary>
        /// Every failure during setup is only logged, so _telemetry can stay null; the other
        /// members and Context guard for that, but the other property accessors do not.
        /// </summary>
        public TelemetrySvc(IServiceProvider sp, string productName = "DRADATIA")
        {
            try
            {
                log = sp.GetService(typeof(ILogEvent)) as ILogEvent;

                // The product name is set on a static member before the Telemetry instance is
                // created, so it applies to every instance.
                Telemetry.PRODUCT_NAME = productName;
                _telemetry = new Telemetry();
                // Name and version are set right after creation so that every event sent later
                // carries them.
                _telemetry.ApplicationName = "MeldeBex";
                _telemetry.ApplicationVersion = VersionAndDate.VersionAndDate.XABOUT_BOX_VERSION_WO_DATE_STRING;
                log.LogEvent($"Initializing telemetry device={_telemetry?.InstallationID} user={_telemetry?.OperatorId} session={_telemetry?.SessionID} debugInfo={_telemetry?.DebugInfo}", true);
            }
            catch (Exception ex)
            {

                log.LogEvent("TelemetrySvc construction failure:" + ex.Message);
            }
        }

        /// <summary>
        /// A null properties or metrics dictionary is handed on to the client unchanged rather than
        /// replaced by an empty one.
        /// </summary>
        public void TrackEvent(string eventType, Dictionary<string, string> properties = null, Dictionary<string, double> metrics = null)
        {
            // Logged before the null check, so every call is recorded even when nothing is sent;
            // null dictionaries print as empty counts.
            log.LogEvent($"TrackEvent {eventType} session {_telemetry?.SessionID} #props={properties?.Count} #metrics={metrics?.Count}");
            try
            {
                if (_telemetry != null)
                {
                    // Production is set again on each event, true only when the instrumentation
                    // key equals the production key, compared without regard to letter case.
                    _telemetry.Production = _telemetry.InstrumentationKey.ToLower() == "<production-instrumentation-key>".ToLower();
                    _telemetry?.TrackEvent(eventType, properties, metrics);
                }
                else
                    log.LogEvent("Null telemetry");
            }
            catch (Exception ex)
            {
                log.LogEvent("TrackEvent failure:" + ex.Message);
            }
        }
        public void Flush()
        {
            try
            {
                // Without a client this does nothing; a failing flush is only logged, so the
                // caller carries on without an exception.
                _telemetry?.Flush();
            }
            catch (Exception ex)
            {

                log.LogEvent("Telemetry Flush failure:" + ex.Message);
            }
        }
    }
}
