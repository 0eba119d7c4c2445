/*
 * Holds one print queue's name, status and the action the user chose, tied to the printer it was
 * created for. Only Name, Status and UserAction raise PropertyChanged. The constructor writes the
 * fields directly, so construction raises nothing.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace MeldeBex.Model
{
    /// <summary>
    /// A print queue of a printer: installed already, or to be installed under this name.
    /// </summary>
    public class QueueItem : IQueueItem, INotifyPropertyChanged
    {
        private string _name;
        private QueueItemStatus _status;
        private UpdateType _userAction;

        public event PropertyChangedEventHandler PropertyChanged;

        public QueueItem(string name, QueueItemStatus status, IPrinterItem printer)
        {
            _name = name;
            _status = status;
            Device = printer;
        }

        private void Changed([CallerMemberName] string name = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
        }

        public IPrinterItem Device { get; }
        public IDriverItem InstalledDriver { get; set; }
        /// <summary>
        /// The setter notifies even when the name is unchanged; UserUpdatedQueueName is not set
        /// here.
        /// </summary>
        public string Name { get { return _name; } set { _name = value; Changed(); } }
        public string QueuePortName { get; set; }
        public string DriverName { get; set; }
        public QueueItemStatus Status { get { return _status; } set { _status = value; Changed(); } }
        public UpdateType UserAction { get { return _userAction; } set { _userAction = value; Changed(); } }
        public bool UserUpdatedQueueName { get; set; }

        public string GetUserActionString()
        {
            // Any action not listed, including the enum default unless it is one of these, gives
            // an empty string, so nothing is shown.
            switch (UserAction)
            {
                case UpdateType.UPDATE: return "Update";
                case UpdateType.UPDATE_TO_GPD: return "Update to the global print driver";
                case UpdateType.UPDATE_TO_TRADITIONAL: return "Update to the model's driver";
                case UpdateType.INSTALL: return "Install";
                default: return "";
            }
        }

        public override string ToString()
        {
            return Name;
        }
    }
}
