/*
 * Holds three telemetry key strings as constants, one each for production, test and development.
 */
namespace SmartStartInterfaces
{
    public class Constants
    {
        public const string ProductionTelemetryKey = "<production-telemetry-key>";
        public const string TestTelemetryKey = "<test-telemetry-key>";
        public const string DevelopmentTelemetryKey = "<development-telemetry-key>";
    }

}
