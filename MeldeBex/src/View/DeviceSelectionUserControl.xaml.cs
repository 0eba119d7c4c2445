/*
 * Code-behind for a printer list that keeps per-row state in sync with mouse, keyboard and
 * system-colour changes. SetViewModel binds the view model and stores the items control in a
 * static field, which the background recolour and the search filter both read, so it must run
 * before either. Once per process, a user-preference handler waits two seconds, then repaints each
 * realised row's grid background through PrinterConverter on the dispatcher. Hovering left of a
 * cached column boundary shows a row's details button, and clicking there toggles its details and
 * glyph. Key-up in the search box sets MatchesPattern on every item.
 */
namespace MeldeBex.View
{
    using System;
    using System.Collections.Concurrent;
    using System.ComponentModel;
    using System.Net.Http;
    using System.Text;
    using System.Threading.Tasks;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Input;
    using System.Windows.Media;

    using Microsoft.Win32;

    using MeldeBex.ViewModel;
    using MeldeBex.View.Converters;
    using System.Windows.Media.Animation;
    using System.Net.NetworkInformation;

    /// <summary>
    /// Interaction logic for the user control.
    /// </summary>
    public partial class DeviceSelectionUserControl : UserControl, IView
    {
        private DeviceSelectionVM _viewModel;
        private IPrintersManager _printerItemsManager;

        public string TypeTag
        {
            get
            {
                return GetType().Name;
            }
        }

        private static DeviceSelectionVM vm = null;

        /// <summary>   Sets the view model. </summary>
        ///
        /// <param name="viewModel">    The view model. </param>
        public void SetViewModel(IViewModel viewModel)
        {
            // The cast throws InvalidCastException for any other view model type. Both the static
            // and the instance field end up holding it.
            vm = _viewModel = (DeviceSelectionVM)viewModel;
            DataContext = _viewModel;
            // The static flag keeps repeated SetViewModel calls, on this or any other instance,
            // from adding more handlers to the process-wide SystemEvents event.
            if (_UserPreferenceChangedNeeded)
            {
                _UserPreferenceChangedNeeded = false;
                Microsoft.Win32.SystemEvents.UserPreferenceChanged += (s, e) =>
                {
                    UserPreferenceChanged();
                };
            }
            // Static, so after several instances exist the recolour and the search filter act on
            // the most recently bound list.
            itemsControl = DiscoveredPrintersItemsControl;
        }
        private static bool _UserPreferenceChangedNeeded = true;

        public DeviceSelectionUserControl(IServices viewModelServices)
        {
            _printerItemsManager = viewModelServices.Printers;
            InitializeComponent();
        }

        /// <summary>
        /// These statics are shared by all instances. While a recolour is pending, further
        /// preference changes return early instead of queuing another task.
        /// </summary>
        private static Task colorMapper = null;
        private static bool running = false;
        private static readonly object lockObject = new object();
        private static ItemsControl itemsControl = null;
        static private void UserPreferenceChanged()
        {
            // The lock makes the test and set of running atomic, so two events arriving at once
            // cannot both start a task.
            lock(lockObject)
            {
                if (running)
                {
                    return; // nothing to do
                }

                running = true;
            }
            // do the processing in a background task
            colorMapper = new Task(() =>{
                // The two-second wait means a burst of preference events within that time causes
                // one repaint, which happens after the burst settles.
                System.Threading.Thread.Sleep(2000);
                try
                {
                    // The element tree may only be touched on the UI thread, so the whole walk
                    // runs synchronously on the dispatcher.
                    ViewUtility.Svcs.Dispatcher.Invoke(() =>
                    {
                        var printerConverter = new PrinterConverter();

                        int itemCount = itemsControl.Items.Count;
                        for (int i = 0; i < itemCount; ++i)
                        {
                            // Only realised containers exist; the null and child-count checks skip
                            // items whose containers or visuals are not built yet.
                            var container = itemsControl.ItemContainerGenerator.ContainerFromIndex(i);
                            if (container != null && VisualTreeHelper.GetChildrenCount(container) > 0)
                            {
                                // The row's Grid is expected as the first child of the container's
                                // first visual child; rows with any other shape are skipped.
                                var vchild = VisualTreeHelper.GetChild(container, 0);
                                if (VisualTreeHelper.GetChildrenCount(vchild) > 0)
                                {
                                    Grid grid = VisualTreeHelper.GetChild(vchild, 0) as Grid;
                                    if (null != grid)
                                    {
                                        // The converter, given the "ItemBackground" parameter,
                                        // maps the item to a brush; a non-Brush result becomes
                                        // null.
                                        grid.Background = printerConverter.Convert(itemsControl.Items[i], null, "ItemBackground", null) as Brush;
                                    }
                                }
                            }
                        }
                    });
                }
                catch(Exception e) {
                    // Failures are logged and swallowed, and finally clears running so later
                    // preference changes can repaint again.
                    ViewUtility.Logger.LogEvent("UserPreferenceChanged Exception:"+e.Message, false);
                }
                finally{
                    running = false;
                }
            });

            colorMapper.Start();
        }

        public bool IsExpandedView()
        {
            return false;
        }

        public void ResetViewSize()
        {
        }

        /// <summary>
        /// The last two hold the hovered row's item, and rightX caches the x limit of the hot area.
        /// </summary>
        private IPrinterItem selectedPrinter;
        private IPrinterItem previousSelectedPrinter;
        private double rightX;

        private void MouseLeavePanel(object sender, MouseEventArgs e)
        {
            // Forgetting the row lets the next hover on it show the button again.
            if (null != previousSelectedPrinter)
            {
                previousSelectedPrinter.ShowDetailsButton = false;
                previousSelectedPrinter = null;
            }
        }
 
        private void Grid_MouseMove(object sender, MouseEventArgs e)
        {
            Grid grid = sender as Grid;
            if (null == grid)
            {
                return;
            }

            // Computed once from the first hovered grid as the sum of its first three column
            // widths, e.g. 40 + 200 + 120 = 360. It is compared with the pointer's X relative to
            // this whole control, so X = 300 is inside and X = 400 is outside.
            if (0 == rightX)
            {
                ColumnDefinitionCollection cdc = grid.ColumnDefinitions;
                rightX = cdc[0].ActualWidth + cdc[1].ActualWidth + cdc[2].ActualWidth;
            }

            var itemPoint = e.GetPosition(this);

            if (itemPoint.X < rightX)
            {
                this.selectedPrinter = grid.DataContext as IPrinterItem;
                // The button and glyph are only touched when the hovered row changes, not on every
                // move.
                if (this.selectedPrinter != this.previousSelectedPrinter)
                {
                    if (null != previousSelectedPrinter)
                    {
                        previousSelectedPrinter.ShowDetailsButton = false;
                    }

                    this.selectedPrinter.ShowDetailsButton = true;
                    // The glyph reflects whether the row's details are currently open.
                    this.selectedPrinter.Glyph = this.selectedPrinter.ShowDetails ? "\uE13C" : "\uE1B0";
                    this.previousSelectedPrinter = selectedPrinter;
                }
            }
            else if (null != previousSelectedPrinter)
            {
                previousSelectedPrinter.ShowDetailsButton = false;
                previousSelectedPrinter = null;
            }
        }

        private void OnInstallPrinterClick(object sender, RoutedEventArgs e)
        {
            // The clicked element's DataContext is the row's printer item.
            _viewModel.OnInstall((sender as FrameworkElement).DataContext as IPrinterItem);
        }

        /// <summary>
        /// The update choices for the row's printer; the click goes on to the row, where
        /// GettingInfo keeps it from toggling the details.
        /// </summary>
        private void OnUpdatePrinterClick(object sender, MouseButtonEventArgs e)
        {
            UpdateChoiceManager.SummonInfoWindow((sender as FrameworkElement).DataContext as IPrinterItem);
        }

        private void InstallIt(object sender, RoutedEventArgs e)
        {
            MessageBox.Show(TextResources.TextResources.IDS_ERROR_32_APP_ON_64_OS, "install", MessageBoxButton.OK);
            // Marking the event handled stops it from routing on to the row.
            e.Handled = true;
        }

        private void ShowDetails(object sender, MouseEventArgs e)
        {
            // The flag is consumed once, so only the click that follows the update click is
            // ignored.
            if (MeldeBex.ViewModel.UpdateChoiceManager.GettingInfo)
            {
                MeldeBex.ViewModel.UpdateChoiceManager.GettingInfo = false;
                return;
            }
            var itemPoint = e.GetPosition(this);

            // The same hot area as hover applies. While rightX is still 0 no X qualifies, so
            // nothing toggles before the first hover.
            if (itemPoint.X < rightX)
            {
                IPrinterItem item = (sender as Grid)?.DataContext as IPrinterItem;

                if (null != item)
                {
                    item.ShowDetails = !item.ShowDetails;
                    item.Glyph = item.ShowDetails ? "\uE13C" : "\uE1B0";

                }
            }
        }

        private void SearchPattern_KeyUp(object sender, KeyEventArgs e)
        {
            // Matching is case-insensitive: both the typed text and the names are lowercased.
            var text = (sender as TextBox)?.Text?.ToLower();
            foreach (var item in itemsControl.Items)
            {
                var printerItem = item as IPrinterItem;
                if (null != printerItem)
                {
                    // An item matches when any of its three names contains the text. An empty
                    // search matches every item with at least one non-null name, since
                    // Contains("") is true.
                    printerItem.MatchesPattern = (printerItem.ModelName?.ToLower()?.Contains(text) == true ||
                                                printerItem.DisplayName.ToLower()?.Contains(text) == true ||
                                                printerItem.ProductName?.ToLower()?.Contains(text) == true);
                }
            }
        }

    }
}
