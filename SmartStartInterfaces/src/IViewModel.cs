/// <summary>
/// Interface for all classes implementing a ViewModel in the View-ViewModel model (MVVM).
/// </summary>
public interface IViewModel
{
    /// <remarks>
    /// Called by the View once it has been bound. Support INotifyPropertyChanged
    /// so that the values of properties bound in the view will be refreshed.
    /// </remarks>
    void Refresh();

    /// <remarks>
    /// Called by the view when it is being closed.
    /// </remarks>
    void OnClose();
}
