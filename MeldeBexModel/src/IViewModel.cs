namespace MeldeBex.Model
{
    /// <summary>
    /// Abstracts a window containing total content.. possibly for re-use.
    /// </summary>
    public interface IViewModel
    {

        /// <summary>
        /// refresh the content
        /// </summary>
        void Refresh();
        /// <summary>
        /// ties up loose ends and closes the window
        /// </summary>
        void OnClose();
    }
}
