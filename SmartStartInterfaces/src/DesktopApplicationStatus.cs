/*
 * Four install states a desktop application can report, including not applicable.
 */
namespace SmartStartInterfaces
{
    public enum DesktopApplicationStatus
    {
        INSTALLED,
        OUT_OF_DATE,
        NOT_INSTALLED,
        NOT_APPLICABLE
    }
}
