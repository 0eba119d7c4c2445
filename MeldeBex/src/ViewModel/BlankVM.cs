using System.ComponentModel;

namespace MeldeBex.ViewModel
{
    /// <summary>
    /// View model of the blank status screen and base of the plain screens' view models: change
    /// notification, and Refresh and OnClose that do nothing until a subclass overrides them.
    /// Subclasses keep their own services and reset flag.
    /// </summary>
    public class BlankVM : IViewModel, INotifyPropertyChanged
    {
        public BlankVM(IServices viewModelServices, bool reset)
        {
        }

        public event PropertyChangedEventHandler PropertyChanged;

        protected virtual void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        public virtual void Refresh()
        {
        }

        public virtual void OnClose()
        {
        }
    }
}
