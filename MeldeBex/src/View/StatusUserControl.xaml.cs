using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace MeldeBex.View
{
    /// <summary>
    /// The one view of every status screen: it shows the device and the status text that the
    /// status view model (a StatusBaseVM) exposes, and has no buttons of its own.
    /// </summary>
    public partial class StatusUserControl : UserControl, IView
    {
        public string TypeTag
        {
            get { return this.GetType().Name; }
        }

        public StatusUserControl()
        {
            InitializeComponent();
            this.Loaded += new RoutedEventHandler(StatusUserControl_Loaded);
        }

        /// <summary>
        /// Several states share this view, so each call rebinds it to the given view model.
        /// </summary>
        public void SetViewModel(IViewModel vm)
        {
            this.DataContext = vm;
        }

        void StatusUserControl_Loaded(object sender, RoutedEventArgs e)
        {
            Keyboard.Focus(this.HeaderText);
        }

        public bool IsExpandedView()
        {
            return false;
        }

        public void ResetViewSize()
        {
        }
    }
}
