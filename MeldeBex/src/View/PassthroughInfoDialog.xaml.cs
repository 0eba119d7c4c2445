using System.Windows;

namespace MeldeBex.View
{
    /// <summary>
    /// Lists the applications for which the type 3 driver with PostScript passthrough is
    /// recommended; its DataContext is the type selector's view model (Applications).
    /// </summary>
    public partial class PassthroughInfoDialog : Window
    {
        public PassthroughInfoDialog()
        {
            InitializeComponent();
        }

        private void OnClose(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}
