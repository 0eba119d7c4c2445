/*
 * Backs a XAML resource dictionary; its click handler closes the Window whose control template
 * contains the clicked element.
 */
using System.Windows;

namespace MeldeBex.Style
{
    public partial class WindowStyle : ResourceDictionary
    {
        public WindowStyle()
        {
            InitializeComponent();
        }

        public void OnCloseClick(object sender, RoutedEventArgs e)
        {
            var window = ((FrameworkElement)sender).TemplatedParent as Window;
            window.Close();
        }
    }
}
