/*
 * Minimal logging contract with a single method that records a message string.
 */
namespace MiviRa.Utils
{
    public interface ILogger
    {
        void LogEvent(string message);
    }
}
