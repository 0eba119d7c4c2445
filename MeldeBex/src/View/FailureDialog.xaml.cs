/*
 * Shows a modal failure message with OK and Cancel buttons, and closes with DialogResult true or
 * false. The message text is written directly into BodyText through the Cause property, and
 * OkEnabled is fixed at true.
 */
namespace MeldeBex.View
{  
    using System.ComponentModel;
    using System.Windows;
    using System.Windows.Input;
    using static TextResources.TextResources;

    /// <summary>
    /// Interaction logic for FailureDialog.xaml
    /// </summary>
    public partial class FailureDialog : Window, INotifyPropertyChanged
    {
        private string _Cause;

        public string Cause
        {
            get
            { return _Cause; }

            set
            {
                if (_Cause != value)
                {
                    _Cause = value;
                    // Writes straight to the text block instead of using a binding, so setting
                    // Cause updates the visible message right away.
                    BodyText.Text = value;
                }
            }
        }

        public FailureDialog(IViewModel model)
        {
            this.InitializeComponent();
            DataContext = model;

            // Cause has not been assigned yet at this point, so the body stays empty until a
            // caller sets Cause.
            BodyText.Text = this.Cause;
        }

        private void Window_KeyDown(object sender, KeyEventArgs e)
        {
        }

        private void OkButton_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
            Close();
        }

        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
            Close();
        }
        
        public event PropertyChangedEventHandler PropertyChanged;

        public bool OkEnabled
        {
            get { return true; }
        }

        protected virtual void OnPropertyChanged(string propertyName)
        {
            this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
