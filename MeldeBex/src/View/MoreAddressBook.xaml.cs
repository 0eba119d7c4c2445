/*
 * Edits optional address book details: folder root, email, fax number and company. The first value
 * assigned to each property becomes its baseline. OK is enabled only when something differs from
 * that baseline, and a changed email must also parse as a mail address. Email input is limited to
 * a subset of printable ASCII, both as characters are typed and after any other text change.
 */
using System.ComponentModel;
using System.Linq;
using System.Net.Mail;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using WK.Libraries.BetterFolderBrowserNS;
using static MeldeBex.TextResources.TextResources;

namespace MeldeBex.View
{
    public partial class MoreAddressBook : Window, INotifyPropertyChanged
    {
        /// <summary>
        /// Baselines for the change check in OkEnabled. Each is captured by its property setter on
        /// the first assignment.
        /// </summary>
        private string originalRoot;
        private string originalEmail;
        private string originalFax;
        private string originalCompany;

        private string _Root;
        public string Root
        {
            get { return _Root; }
            set
            {
                if (value != _Root)
                {
                    // The first assignment, made while the field is still null, is recorded as the
                    // baseline. Later changes are then compared against it.
                    if (_Root == null)
                        originalRoot = value;

                    _Root = value;
                    OnPropertyChanged("OkEnabled");
                }
            }
        }

        private string _Email;
        public string Email
        {
            get { return _Email; }
            set
            {
                if (_Email != value)
                {
                    // Email records its baseline only while the field is null. An initial empty
                    // string therefore also counts as the baseline.
                    if (_Email == null)
                        originalEmail = value;

                    _Email = value;
                    OnPropertyChanged("OkEnabled");
                }
            }
        }

        private string _FaxNumber;
        public string FaxNumber
        {
            get { return _FaxNumber; }
            set
            {
                if (_FaxNumber != value)
                {
                    // Fax and company treat both null and empty as not yet set. After an empty
                    // first value, the next non-empty value replaces the baseline.
                    if (string.IsNullOrEmpty(_FaxNumber))
                        originalFax = value;

                    _FaxNumber = value;
                    OnPropertyChanged("OkEnabled");
                }
            }
        }

        private string _Company;
        public string Company
        {
            get { return _Company; }
            set
            {
                if (_Company != value)
                {
                    if (string.IsNullOrEmpty(_Company))
                        originalCompany = value;

                    _Company = value;
                    OnPropertyChanged("OkEnabled");
                }
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public MoreAddressBook()
        {
            this.InitializeComponent();
            DataContext = this;
        }

        private void Window_KeyDown(object sender, KeyEventArgs e)
        {
        }

        private void GetPath()
        {
            BetterFolderBrowser dialog = new BetterFolderBrowser();

            dialog.Title = "Select folder...";
            // The current Root is used as the browser's starting folder. Choosing OK updates Root,
            // which raises OkEnabled, and also writes Location.Text directly.
            dialog.RootFolder = Root;
            dialog.Multiselect = false;

            if (dialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                Root = dialog.SelectedFolder;
                Location.Text = Root;
            }
        }

        private void OkButton_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
            Close();
        }
        private void Email_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Removes any disallowed characters that get past PreviewTextInput, such as pasted
            // text, and moves the caret to the end. Reassigning Text raises this event again, but
            // the stripped text then passes the check.
            if(e.Source is TextBox txt && HasNotEmailAsciiItems(txt.Text))
            {
                txt.Text = StripNotEmailAsciiItems(txt.Text);
                txt.CaretIndex = txt.Text.Length;
            }
        }

        /// <summary>
        /// Determines if entry is valid ASCII
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Email_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            var text = e.Text;
            for (int i = 0; i < text.Length; i++)
            {
                var n = text[i];

                // A single bad character rejects the whole text of this input event, not just that
                // character.
                if (!IsEmailAscii(n))
                {
                    e.Handled = true;
                }
            }
        }

        private bool IsEmailAscii(char n)
        {
            // Excluded characters are control codes, parentheses, colon, semicolon, less-than,
            // square brackets, backslash and anything above 126.
            var i = (int)n;

            // always include 32
            if (i == 32 ||

                // ! -> '
                (i >= 33 && i <= 39) ||

                // * -> 9
                (i >= 42 && i <= 57) ||

                // = -> Z
                (i >= 61 && i <= 90) ||

                // ^ -> ~
                (i >= 94 && i <= 126))
                return true;

            return false;
        }

        private string StripNotEmailAsciiItems(string input)
        {
            return new string(input.ToCharArray().Where(c => { return IsEmailAscii(c); }).ToArray());
        }

        private bool HasNotEmailAsciiItems(string input)
        {
            return input.ToCharArray().Where(c => { return !IsEmailAscii(c); }).Any();
        }

        private void FolderClick(object sender, RoutedEventArgs e)
        {
            GetPath();
        }

        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
            Close();
        }

        public bool OkEnabled
        {
            get
            {
                // An edited email decides the result by itself, whatever the other fields hold.
                // MailAddress throws on null, empty or malformed input, so "abc" or a cleared
                // field gives false.
                if (_Email != originalEmail)
                {
                    try
                    {
                        MailAddress mail = new MailAddress(Email);
                    }
                    catch
                    {
                        return false;
                    }

                    return true;
                }

                // Below fields are not mandatory so can be empty.
                if (_Root != originalRoot )
                    return true;

                if (_Company != originalCompany)
                    return true;

                if (_FaxNumber != originalFax)
                    return true;


                return false;
            }
        }

        protected virtual void OnPropertyChanged(string propertyName)
        {
            this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
