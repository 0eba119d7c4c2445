/*
 * Code-behind for a printer-not-found view that passes the search-again button and a manual
 * address entry to its view model. SetViewModel must run before either handler fires, because both
 * handlers call the stored view model. Pressing Enter in the address box acts like the connect
 * button, and keyboard focus goes to the header once the view loads.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using MeldeBex.ViewModel;

namespace MeldeBex.View;

/// <summary>
///     Interaction logic for PrinterNotFoundUserControl.xaml
/// </summary>
public partial class PrinterNotFoundUserControl : UserControl, IView
{
    private PrinterNotFoundVM _viewModel;

    public PrinterNotFoundUserControl()
    {
        InitializeComponent();
        Loaded += PrinterNotFoundUserControl_Loaded;
    }

    public string TypeTag => GetType().Name;

    public void SetViewModel(IViewModel vm)
    {
        _viewModel = (PrinterNotFoundVM)vm;

        DataContext = _viewModel;
    }

    private void PrinterNotFoundUserControl_Loaded(object sender, RoutedEventArgs e)
    {
        Keyboard.Focus(HeaderText);
    }

    private void OnSearchAgainClick(object sender, RoutedEventArgs e)
    {
        _viewModel.OnSearchAgain();
    }

    private void OnConnectClick(object sender, RoutedEventArgs e)
    {
        // An empty box is ignored, so the view model is asked to search only when some text is
        // present.
        if (IPText.Text.Length == 0)
        {
            return;
        }

        _viewModel.OnManualSearch(IPText.Text);
    }

    public bool IsExpandedView()
    {
        return false;
    }

    public void ResetViewSize()
    {
    }

    private void IPText_KeyDown(object sender, KeyEventArgs e)
    {
        if (e.Key == Key.Return)
        {
            OnConnectClick(this, new RoutedEventArgs());
        }
    }
}
