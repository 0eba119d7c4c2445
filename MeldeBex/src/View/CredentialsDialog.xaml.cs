/*
 * Collects a user name and password for a network scan. The dialog binds to itself, starts with
 * the view model's current login name, and copies both values back to the view model only when OK
 * is pressed. OK is enabled once neither field is empty.
 */
namespace MeldeBex.View
{
    using System.ComponentModel;
    using System.Windows;
    using System.Windows.Input;
    using MeldeBex.ViewModel;

    public partial class CredentialsDialog : Window, INotifyPropertyChanged
    {
        private SetupSmbScanVM _vm;
        private string _UserName;

        public CredentialsDialog(SetupSmbScanVM vm)
        {
            // The dialog is its own binding source, so XAML bindings resolve to UserName and
            // OkEnabled here rather than to the view model.
            this.DataContext = this;
            _vm = vm;
            // Starts with the view model's login name. Edits stay local until OK, so Cancel or
            // Escape leave the view model unchanged.
            this.UserName = vm.ScanLoginName;
            this.InitializeComponent();
            this.Title = TextResources.TextResources.IDS_ENTER_NETWORK_CREDENTIALS;
            HeaderText.Text = TextResources.TextResources.IDS_ENTER_NETWORK_CREDENTIALS;
            // The scan document path from the view model is placed into the formatted prompt text.
            BodyText.Text = string.Format(TextResources.TextResources.IDS_ENTER_YOUR_CREDENTIALS, vm.ScanDocumentPath);
            this.Loaded += OnLoaded;
        }

        public string UserName
        {
            get
            { return _UserName; }

            set
            {
                if (this._UserName != value)
                {
                    this._UserName = value;
                    // Raises OkEnabled rather than UserName, because the enabled state of the OK
                    // button depends on this value.
                    this.OnPropertyChanged("OkEnabled");
                }
            }
        }

        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            Keyboard.Focus(PasswordBox);
        }

        public bool OkEnabled
        {
            // Both fields must be non-empty. For example, a user name with a blank password gives
            // false.
            get { return !string.IsNullOrEmpty(UserName) && !string.IsNullOrEmpty(PasswordBox.Password); }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        private void OnOkButton(object sender, RoutedEventArgs e)
        {
            _vm.ScanLoginName = this.UserName;
            _vm.ScanLoginPassword = PasswordBox.Password;
            DialogResult = true;
            Close();
        }

        private void OnCancelButton(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
            Close();
        }

        private void OnKeyDown(object sender, KeyEventArgs e)
        {
            // Handle escape

            if (e.Key == Key.Escape)
            {
                e.Handled = true;
                DialogResult = false;
                Close();
            }
        }

        protected virtual void OnPropertyChanged(string propertyName)
        {
            this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        private void PasswordBox_PasswordChanged(object sender, RoutedEventArgs e)
        {
            // The password is read straight from the box instead of a bound property, so each
            // change must raise OkEnabled here to re-evaluate the OK button.
            this.OnPropertyChanged("OkEnabled");
        }
    }
}
