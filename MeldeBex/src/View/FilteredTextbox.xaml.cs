/*
 * A TextBox that screens input against two optional character sets: when non-empty, ValidChars
 * lists the only characters allowed and InvalidChars lists characters that are refused. Typed
 * input is checked in the PreviewTextInput handler, which marks refused input as handled so it is
 * never inserted. Pasted text is checked by a pasting handler that cancels the whole paste if any
 * character fails IsTextValid. Typing updates InvalidCharacter, which raises PropertyChanged only
 * when its value flips; pasting leaves that flag untouched.
 */
namespace MeldeBex.View
{
    using System.ComponentModel;
    using System.Security;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Input;

    public partial class FilteredTextBox : TextBox, INotifyPropertyChanged
    {
        /// <summary>
        /// Both properties are registered without metadata, so they default to null, which the
        /// checks treat like empty: no restriction.
        /// </summary>
        public static readonly DependencyProperty ValidCharsProperty =
            DependencyProperty.Register("ValidChars", typeof(string), typeof(FilteredTextBox));

        public static readonly DependencyProperty InvalidCharsProperty =
            DependencyProperty.Register("InvalidChars", typeof(string), typeof(FilteredTextBox));

        private bool invalidCharacter;

        public FilteredTextBox()
        {
            this.InitializeComponent();
            this.PreviewTextInput += new TextCompositionEventHandler(this.FilteredTextBox_PreviewTextInput);
            this.InvalidCharacter = false;
            // A paste does not raise PreviewTextInput, so it needs this separate check.
            DataObject.AddPastingHandler(this, new DataObjectPastingEventHandler(this.OnPaste));
        }

        public event PropertyChangedEventHandler PropertyChanged;

        private void OnPaste(object sender, DataObjectPastingEventArgs e)
        {
            // A paste without Unicode text (autoconversion allowed) is not inspected and proceeds
            // normally.
            if (!e.SourceDataObject.GetDataPresent(DataFormats.UnicodeText, true))
            {
                return;
            }

            string text = e.SourceDataObject.GetData(DataFormats.UnicodeText) as string;
            if (!this.IsTextValid(text))
            {
                // One bad character rejects the entire paste; nothing is trimmed. With ValidChars
                // "0123456789", pasting "12a4" is cancelled and "124" goes through.
                e.CancelCommand();
            }
        }

        private bool IsTextValid(string text)
        {
            if (!string.IsNullOrEmpty(this.ValidChars))
            {
                for (int i = 0; i < text.Length; i++)
                {
                    if (this.ValidChars.IndexOf(text[i]) == -1)
                    {
                        return false;
                    }
                }
            }

            // Both checks apply when both sets are given, so a character listed in each is
            // rejected.
            if (!string.IsNullOrEmpty(this.InvalidChars))
            {
                for (int i = 0; i < text.Length; i++)
                {
                    if (this.InvalidChars.IndexOf(text[i]) > -1)
                    {
                        return false;
                    }
                }
            }

            return true;
        }

        private void FilteredTextBox_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            // e.Text is matched as a whole substring, so a multi-character composition passes only
            // if it appears unbroken in ValidChars. Each of its characters is looked up in
            // InvalidChars, as a pasted one is.
            if (!string.IsNullOrEmpty(this.ValidChars) && this.ValidChars.IndexOf(e.Text) == -1)
            {
                // With ValidChars "0123456789", typing "x" gives IndexOf -1, so it is blocked and
                // the flag is raised.
                e.Handled = true;
                this.InvalidCharacter = true;
            }
            else if (!string.IsNullOrEmpty(this.InvalidChars) && e.Text.IndexOfAny(this.InvalidChars.ToCharArray()) > -1)
            {
                e.Handled = true;
                this.InvalidCharacter = true;
            }
            else
            {
                // Any accepted input clears the flag, so a warning lasts only until the next valid
                // keystroke.
                e.Handled = false;
                this.InvalidCharacter = false;
            }
        }

        public string ValidChars
        {
            get { return (string)this.GetValue(FilteredTextBox.ValidCharsProperty); }
            set { this.SetValue(FilteredTextBox.ValidCharsProperty, value); }
        }

        public string InvalidChars
        {
            get { return (string)this.GetValue(FilteredTextBox.InvalidCharsProperty); }
            set { this.SetValue(FilteredTextBox.InvalidCharsProperty, value); }
        }

        public bool InvalidCharacter
        {
            get
            {
                return this.invalidCharacter;
            }

            set
            {
                // Skipping equal values keeps PropertyChanged from firing on every accepted
                // keystroke.
                if (this.invalidCharacter == value)
                {
                    return;
                }

                this.invalidCharacter = value;
                this.NotifyPropertyChanged("InvalidCharacter");
            }
        }

        private void NotifyPropertyChanged(string info)
        {
            if (this.PropertyChanged != null)
            {
                this.PropertyChanged(this, new PropertyChangedEventArgs(info));
            }
        }
    }
}
