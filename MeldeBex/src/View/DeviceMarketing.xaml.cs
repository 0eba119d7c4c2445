/*
 * A marketing panel whose button asks the InstallationCompleteVM in its DataContext to launch
 * marketing content.
 */
using System.Windows;
using System.Windows.Controls;
using MeldeBex.ViewModel;

namespace MeldeBex.View
{
    /// <summary>
    /// Interaction logic for DeviceMarketing.xaml
    /// </summary>
    public partial class DeviceMarketing : UserControl
    {
        public DeviceMarketing()
        {
            InitializeComponent();
        }
        /// <summary>
        /// Expects DataContext to be an InstallationCompleteVM.
        /// </summary>
        private void Button_Click(object sender, RoutedEventArgs e)
        {
            (DataContext as InstallationCompleteVM).LaunchMarketing();
        }
    }

}
