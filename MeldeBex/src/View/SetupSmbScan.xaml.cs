/*
 * Hosts a setup step for network scanning. Button clicks are forwarded to SetupSmbScanVM, and name
 * fields are limited to printable ASCII. SetViewModel must be called before any click, because
 * every handler uses the stored view model. On load, keyboard focus moves to the first name box.
 */
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using static MeldeBex.TextResources.TextResources;
using MeldeBex.ViewModel;

namespace MeldeBex.View
{
    public partial class SetupSmbScan : UserControl, IView
    {
        public string TypeTag => this.GetType().Name;

        /// <summary>
        /// Set only by SetViewModel. Until then, each forwarding handler would dereference null.
        /// </summary>
        MeldeBex.ViewModel.SetupSmbScanVM _viewModel;

        public SetupSmbScan()
        {
            InitializeComponent();
            Loaded += SetupSmbScan_Loaded;
        }

        public void SetViewModel(IViewModel vm)
        {
            // A direct cast, so passing any other view model type throws InvalidCastException.
            this._viewModel = (MeldeBex.ViewModel.SetupSmbScanVM)vm;

            // Connect the UserControl to the viewmodel.
            this.DataContext = this._viewModel;
        }

        private void SetupSmbScan_Loaded(object sender, RoutedEventArgs e)
        {
            // Focuses the first name field so the user can type immediately.
            Keyboard.Focus(FirstName);
        }

        public bool IsExpandedView() { return false; }
        public void ResetViewSize() { }

        private void OnSetupPushScan(object sender, RoutedEventArgs e)
        {
         
        }


        private void Next_Click(object sender, RoutedEventArgs e)
        {
            _viewModel.Next();
        }

        private void Skip_Click(object sender, RoutedEventArgs e)
        {
            _viewModel.Skip();
        }



        private void OnMoreInfo(object sender, RoutedEventArgs e)
        {
            _viewModel.MoreInfo();
        }

        private void Browse_Click(object sender, RoutedEventArgs e)
        {

            _viewModel.Browse();
        }


        private void InfoClicked(object sender, RoutedEventArgs e)
        {
            _viewModel.ShowInfo();
        }

        /// <summary>
        /// Causes input to be ignored if invalid
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Name_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            var text = e.Text;
            for(int i = 0; i < text.Length;i++)
            {
                var n = text[i];

                // One character outside the range is enough to reject the whole input event.
                if (!IsPrintableAscii(n))
                {
                    e.Handled = true;
                }
            }

            
        }

        private void Name_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Catches text that bypasses PreviewTextInput, such as pasted text. It strips every
            // non-printable character and places the caret at the end. Reassigning Text raises
            // this event once more, and that pass finds nothing to strip.
            if(e.Source is TextBox txt && HasNotPrintableAsciiItems(txt.Text))
            {
                txt.Text = StripNotPrintableAsciiItems(txt.Text);
                txt.CaretIndex = txt.Text.Length;
            }
            
        }
        /// <summary>
        /// Determines if character is printable ASCII
        /// </summary>
        /// <param name="n">Character</param>
        /// <returns>True if printable ASCII</returns>
        private bool IsPrintableAscii(char n)
        {
            var i = (int)n;
            // Accepts codes 32 to 126, from space through tilde. Tab, newline, DEL and all
            // non-ASCII letters fail.
            return (i >= 32 && i < 127);
        }

        private string StripNotPrintableAsciiItems(string input)
        {
            return new string(input.ToCharArray().Where(c => { return IsPrintableAscii(c); }).ToArray());
        }

        private bool HasNotPrintableAsciiItems(string input)
        {
            return input.ToCharArray().Where(c => { return !IsPrintableAscii(c); }).Any();
        }
    }
}
