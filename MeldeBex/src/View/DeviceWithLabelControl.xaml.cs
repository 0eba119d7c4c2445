/*
 * Code-behind for a user control whose constructor only loads its XAML-defined content through
 * InitializeComponent and adds no behavior of its own.
 */
using System.Windows;
using System.Windows.Automation;
using System.Windows.Controls;
using MeldeBex.ViewModel;

namespace MeldeBex.View
{
    /// <summary>
    /// Interaction logic for DeviceWithLabelControl.xaml
    /// </summary>
    public partial class DeviceWithLabelControl : UserControl
    {
        public DeviceWithLabelControl()
        {
            InitializeComponent();
        }
    }
}
