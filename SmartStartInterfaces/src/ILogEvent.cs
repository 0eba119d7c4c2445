/*
 * Logs a message; mandatory defaults to false when omitted.
 */
namespace SmartStartInterfaces
{
    public interface ILogEvent
    {
        void LogEvent(string message, bool mandatory = false);
    }
}
