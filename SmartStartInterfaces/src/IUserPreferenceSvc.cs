namespace SmartStartInterfaces
{
    /// <summary>
    /// Public contract for user preference service
    /// </summary>
    public interface IUserPreferenceSvc
    {
        void Dispose();
        /// <summary>
        /// Dialogs hidden by "do not show again", tracked by id.
        /// </summary>
        bool IsDialogHidden(string dialogId);
        void SetDialogAsHidden(string dialogId);
    }
}
