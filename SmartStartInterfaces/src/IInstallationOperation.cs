/*
 * One installation step, exposing its type, status and display text.
 */
namespace SmartStartInterfaces
{
    public interface IInstallationOperation
    {
        OperationType OperationType { get; }

        InstallationStatus OperationStatus { get; }

        string Text { get; }
    }
}
