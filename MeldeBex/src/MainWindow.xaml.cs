/*
 * Hosts the installer's main window. The constructor sets up logging, right-to-left layout and the
 * Loaded hook. The Loaded handler builds the EUWManager, shares it through ViewUtility, checks the
 * OS and runs Initialize, which binds the window to the manager and wires the logo and keyboard
 * handlers. _svcs is only assigned in that handler, so every method that goes through it must run
 * after Loaded. Views are swapped in by SetContent and resized by ResetContentSize, and
 * UpdateDiscoveryState maps discovery progress to the activity indicator and the not-found row.
 * Close requests from Escape, the window or callers end in OnCloseRequest, which asks the manager
 * whether shutdown is allowed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Media.Imaging;



namespace MeldeBex
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window, IContentContainer
    {
        #region privateData

        /// <summary>
        /// Win32 window-style index and system-menu style bit, for use with the GetWindowLong and
        /// SetWindowLong imports below.
        /// </summary>
        private const int GWL_STYLE = -16;
        private const int WS_SYSMENU = 0x80000;
        /// <summary>
        /// Resolved from the service provider in the constructor and used without a null check
        /// afterwards, so the provider must register ILogEvent.
        /// </summary>
        private ILogEvent log;
        IServiceProvider serviceProvider;
        /// <summary>
        /// Stays null until the Loaded handler creates it, and every method that reads it depends
        /// on Loaded having run first.
        /// </summary>
        MeldeBex.ViewModel.EUWManager _svcs;
        public bool testBoolean = true;

        #endregion privateData

        [DllImport("user32.dll", SetLastError = true)]
        private static extern int GetWindowLong(IntPtr hWnd, int nIndex);

        [DllImport("user32.dll")]
        private static extern int SetWindowLong(IntPtr hWnd, int nIndex, int dwNewLong);

        /// <summary>
        /// Static commands shared by all instances; their Ctrl+Alt gestures are attached in the
        /// Loaded handler, and ReloadManifest and ToggleSearch are their handlers.
        /// </summary>
        public static RoutedCommand ReloadManifestCommand = new RoutedCommand();
        public static RoutedCommand ToggleSearchCommand = new RoutedCommand();

        public MainWindow(IServiceProvider sp)
        {
            serviceProvider = sp;

            log = sp.GetService(typeof(ILogEvent)) as ILogEvent;

            log.LogEvent("opening main window", false);

            // Programmatically set FlowDirection to RightToLeft
            if (System.Globalization.CultureInfo.CurrentCulture.TextInfo.IsRightToLeft)
            {
                FlowDirection = FlowDirection.RightToLeft;
            }

            // A failure here ends the process with exit code 0, and nothing about the exception is
            // logged.
            try
            {
                InitializeComponent();
            }
            catch (Exception ex)
            {
                Environment.Exit(0); //just exit the app for not found dll files
            }
            // Setup that needs the laid-out window, such as reading ContentRow.ActualHeight, is
            // deferred to Loaded.
            this.Loaded += new RoutedEventHandler(EndUserWizardMainWindow_Loaded);           
            MapColors();
            // Starting in ACTIVE makes the first switch to NoPrintersFound count as the first
            // one.
            _currentDiscoveryState = DiscoveryState.ACTIVE;
        }      
   

        public void MapColors()
        {
        }

        /// <summary>
        /// Blocks until no other installer is running. Each pass shows a Retry/Close dialog and
        /// Retry re-checks. Any result other than true, including a dialog closed without a result,
        /// exits with code 0. It needs _svcs, so it is only valid after Loaded.
        /// </summary>
        public void WaitForAlreadyRunningInstallers()
        {
            while (_svcs.Installation.InstallerCurrentlyRunning())
            {
                var promptDialog = new View.PromptDialog(new View.PromptDialogData
                {
                    BodyText = TextResources.TextResources.IDS_RUNNING_ANOTHER_INSTALLER,
                    HeaderText = TextResources.TextResources.IDS_UNABLE_TO_RUN,
                    IsTwoButton = true,
                    Button1Text = TextResources.TextResources.IDS_RETRY,
                    Button2Text = TextResources.TextResources.IDS_CLOSE
                });

                if (promptDialog.ShowDialog() != true)//anything but retry
                {
                    Environment.Exit(0);
                }
            }
        }

        /// <summary>
        /// Sets both the formatting culture and the resource-lookup culture, but only for the
        /// calling thread. GetCultureInfo throws CultureNotFoundException for an unknown name.
        /// </summary>
        private void ChangeLanguage(string myCulture)
        {
            System.Threading.Thread.CurrentThread.CurrentCulture = System.Globalization.CultureInfo.GetCultureInfo(myCulture);
            System.Threading.Thread.CurrentThread.CurrentUICulture = System.Globalization.CultureInfo.GetCultureInfo(myCulture);
        }

        private string NameObj(System.Management.ManagementObject queryObj)
        {
            // A missing or null Name becomes "-".
            return queryObj["Name"]?.ToString() ?? "-";
        }

        /// <summary>
        /// Shows every property of a WMI object in a Yes/No box, with the name first, and returns
        /// true only when the user answers Yes. The tag is appended to the caption, so tag " 2"
        /// gives "Continue 2".
        /// </summary>
        private bool DisplayObj(System.Management.ManagementObject queryObj, string tag = "")
        {
            System.Text.StringBuilder messageBoxInput = new System.Text.StringBuilder();
            bool toContinue = true;

            string name = NameObj(queryObj);
            messageBoxInput.AppendLine(name);
            foreach (var prop in queryObj.Properties)
            {
                // The name already went on the first line, so the property called Name, in any
                // letter case, is skipped here.
                if (prop.Name.ToLower() != "name")
                {
                    messageBoxInput.AppendLine(String.Format("{0}={1}", prop.Name, queryObj[prop.Name]));
                }
            }

            if (MessageBox.Show(messageBoxInput.ToString(), "Continue" + tag, MessageBoxButton.YesNo) != MessageBoxResult.Yes)
            {
                toContinue = false;
            }
            messageBoxInput.Clear();
            return toContinue;
        }

        private void DebugCode()
        {
        }

        private void EndUserWizardMainWindow_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                // Ctrl+Alt+M reloads the manifest and Ctrl+Alt+F toggles the search box.
                ReloadManifestCommand.InputGestures.Add(new KeyGesture(Key.M, ModifierKeys.Control | ModifierKeys.Alt));
                ToggleSearchCommand.InputGestures.Add(new KeyGesture(Key.F, ModifierKeys.Control | ModifierKeys.Alt));

                // The manager gets this window as its content container, plus the window's
                // Dispatcher. ViewUtility's static fields then share the manager, the provider and
                // the log with the views.
                _svcs = new MeldeBex.ViewModel.EUWManager(serviceProvider, this, Dispatcher);
                View.ViewUtility.Svcs = _svcs;
                View.ViewUtility.ServiceProvider = serviceProvider;
                View.ViewUtility.Logger = log;


                // An unsupported OS only produces a warning, and the user can still continue past
                // the dialog.
                if (!IsSupportedOperatingSystem())
                {
                    BadOsWarning();
                }

            }
            catch (BadImageFormatException)
            { //our serviceLib is not running under the right OS. The can happen only when buildig a win32 app for bot win64&win32
                string appName = TextResources.TextResources.IDS_OBREFEN_PRINTER_INSTALLER;
                // ARM64 devices get the same message as 64-bit systems. The services do not exist
                // yet here, so the process and App answer.
                if (Environment.Is64BitOperatingSystem || App.isArm64.Value)
                {//running on 64 bit os
                    MessageBox.Show(TextResources.TextResources.IDS_ERROR_32_APP_ON_64_OS, appName, MessageBoxButton.OK);
                }
                else
                {
                    MessageBox.Show(TextResources.TextResources.IDS_ERROR_64_APP_ON_32_OS, appName, MessageBoxButton.OK);
                }
                // Both messages end with exit code 1, so the second try block and Initialize never
                // run after this exception.
                Environment.Exit(1);
                return;
            }
            try
            {
                // When Initialize returns false it has already called Application.Shutdown;
                // Environment.Exit then ends the process at once with code 1.
                if (!Initialize())
                {
                    Environment.Exit(1);
                    return;
                }
                // The row height after first layout is the base that SetContent and
                // ResetContentSize add 55 pixels to; before this it is 0.
                _contentControlHeight = ContentRow.ActualHeight;
                // Clears any application-wide cursor override so the normal cursor returns.
                Mouse.OverrideCursor = null;
            }
            catch (Exception ex)
            {
                // Errors raised after the manager exists are handed to ExDisp, and the window
                // stays open.
                ViewModel.EUWManager.ExDisp(ex, "EndUserWizardMainWindow_Loaded");
            

            }
        }
        /// <summary>
        /// Continue is the first button and Close the second. Only an explicit false result exits,
        /// so a null result from ShowDialog lets the app continue.
        /// </summary>
        public static void BadOsWarning()
        {
            var promptDialog = new View.PromptDialog(new View.PromptDialogData
            {
                IsTwoButton = true,
                HeaderText = TextResources.TextResources.IDS_UNSUPPORTED_OS_TITLE,
                BodyText = TextResources.TextResources.IDS_APP_NOT_SUPPORTED_MSG,
                Button1Text = TextResources.TextResources.IDS_CONTINUE,
                Button2Text = TextResources.TextResources.IDS_CLOSE,
                IsDoNotShowAgain = false,
            });

            if (promptDialog.ShowDialog() == false)
            {//negative answer close the window
                Environment.Exit(0); //just exit the app for not win10 only

            }

        }


        /// <summary>
        /// Raised by both the more-options button and the "Don't see your printer?" button, with
        /// this window as sender.
        /// </summary>
        public event EventHandler MoreOptionsEvent;

        /// <summary>
        /// Handler for ReloadManifestCommand. A missing theme file still counts as success, and any
        /// other result skips rediscovery.
        /// </summary>
        public void ReloadManifest(object sender, ExecutedRoutedEventArgs e)
        {
            var retVal = _svcs.PickManifest();
            if (retVal.Result == ManifestSuccess.Success || retVal.Result == ManifestSuccess.SuccessMissingThemeFile)
            {
                _svcs.RediscoverAll();

            }
        }

        public void ToggleSearch(object sender, ExecutedRoutedEventArgs e)
        {
            // The lookup is by the names SearchPattern and SearchText, so those XAML names must
            // stay in step with these strings. If SearchPattern is absent, the command does
            // nothing.
            FrameworkElement element = LogicalTreeHelper.FindLogicalNode(Application.Current.MainWindow, "SearchPattern") as FrameworkElement;
            if (element != null)
            {
                element.Visibility = element.Visibility == Visibility.Visible
                    ? Visibility.Collapsed
                    : Visibility.Visible;
                var tbox = LogicalTreeHelper.FindLogicalNode(element, "SearchText") as TextBox;

                if (element.Visibility == Visibility.Visible)
                {
                    tbox.Focus();
                }
                else
                {
                    // Hiding the search box also clears its text, and with it the filter.
                    tbox.Text = string.Empty;
                    foreach (var printer in _svcs.Printers.GetPrinters())
                    {
                        printer.MatchesPattern = true;
                    }
                }
            }
        }

       
        /// <summary>
        /// Determines whether the OS is supported by our EW
        /// </summary>
        /// <returns></returns>
        private bool IsSupportedOperatingSystem()
        {
            // Every OSTypes value other than Unsupported passes.
            return App.OSType != OSTypes.Unsupported;
        }
       
        private void OnMouseLeftButtonUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
        }
        #region IContentContainer Implementation
        /// <summary>
        /// Replaces the single child of ContentContainer with the new view. An expanded view makes
        /// the row 55 pixels taller than the height captured at load, so 400 becomes 455, and
        /// ResetContentSize later shrinks it back.
        /// </summary>
        public void SetContent(IView content)
        {
            ContentContainer.Children.Clear();
            ContentContainer.Children.Add(content as UserControl);
            if (content.IsExpandedView())
            {
                ContentRow.Height = new GridLength(_contentControlHeight + 55);
            }

            // Kept so that ResetContentSize can tell the same view to reset its own size.
            _currentView = content;
        }
        private IView _currentView;
        double _contentControlHeight = 0;
       
        public void ResetContentSize()
        {
            // The work is queued on the window's dispatcher. The row animates over one second from
            // base+55 down to the base, for example from 455 to 400. The view's ResetViewSize is
            // called right after the animation starts, not when it ends.
            Dispatcher.BeginInvoke((Action)delegate ()
            {
                var _animation = new MeldeBex.View.GridLengthAnimation()
                {
                    From = new GridLength(_contentControlHeight + 55),
                    To = new GridLength(_contentControlHeight),
                    UnitType = GridUnitType.Pixel,
                    Duration = new TimeSpan(0, 0, 0, 0, 1000)
                };
                ContentRow.BeginAnimation(RowDefinition.HeightProperty, _animation);
                _currentView.ResetViewSize();

            });
        }
        #endregion

        /// <summary>
        /// Holds the last state applied on the UI thread. The next update reads it as the previous
        /// state, and it is written only inside the queued delegate below.
        /// </summary>
        DiscoveryState _currentDiscoveryState;
        public void UpdateDiscoveryState()
        {
            // Once a timeout has been recorded, every parameterless call passes false, which
            // forces the state to COMPLETE from then on.
            UpdateDiscoveryState(!TimedOutWhileWaitingForDiscoveryToComplete);
        }


        public bool TimedOutWhileWaitingForDiscoveryToComplete
        { get; set; } = false;
        /// <summary>
        /// Decides whether discovery is active, then shows or hides the activity indicator and the
        /// not-found row, but only while the requested state is DeviceSelectionScanning. Element
        /// changes go through EnsureDispatch, and visibility updates go through a queued dispatcher
        /// call.
        /// </summary>
        public void UpdateDiscoveryState(bool check)
        {
            DiscoveryState newState = DiscoveryState.COMPLETE;

            // A false check marks the timeout and leaves newState at COMPLETE, even if discovery
            // is still active.
            if (!check)
            {
                TimedOutWhileWaitingForDiscoveryToComplete = true;
            }

            // Discovery counts as active while either discovery or queue discovery is running. For
            // example, check true, IsActive false and QueueDiscoveryInProgress true gives ACTIVE,
            // so the indicator stays visible and the not-found row stays hidden.
            if (check)
            {
                if (_svcs.Discovery.IsActive || _svcs.Queue.QueueDiscoveryInProgress)
                {
                    newState = DiscoveryState.ACTIVE;
                }
            }

            // The indicator is visible only for ACTIVE, and every other state hides it.
            var activityIndicatorVisibility = Visibility.Visible;
            var printerNotFoundRowVisibility = Visibility.Collapsed;

            if (newState != DiscoveryState.ACTIVE)
            {
                activityIndicatorVisibility = Visibility.Collapsed;
            }

            switch (_svcs.StateManager.GetRequestedState())
            {
                case DradatiaState.DeviceSelectionScanning:
                    //scenarios covered:
                    //1) normal startup with cups pritner state

                    if (newState == DiscoveryState.NoPrintersFound)
                    {
                        if (_currentDiscoveryState == DiscoveryState.ACTIVE)
                        {
                            printerNotFoundRowVisibility = Visibility.Visible;
                        }
                        else
                        {//it is not the first time 
                            return;
                        }
                    }
                    else if (newState == DiscoveryState.COMPLETE)
                    {//Can't tell from the state if cups are on. Quiestion for the discovery object
                        printerNotFoundRowVisibility = Visibility.Visible;
                    }

                    // For example, COMPLETE gives a hidden indicator and a visible row, so the
                    // activity stack is removed and the don't-see button is inserted.
                    if (activityIndicatorVisibility == Visibility.Visible)
                    {
                        _svcs.EnsureDispatch(() =>
                        {
                            InsertDiscoveringPrintersElements();
                        });
                    }
                    else
                    {
                        _svcs.EnsureDispatch(() =>
                        {
                            RemoveDiscoveringPrintersElements();
                        });
                    }

                    if (printerNotFoundRowVisibility == Visibility.Visible)
                    {
                        _svcs.EnsureDispatch(() =>
                        {
                            InsertPrinterNotFoundElements();
                        });
                    }
                    else
                    {
                        _svcs.EnsureDispatch(() =>
                        {
                            RemovePrinterNotFoundElements();
                        });
                    }

                    
                        // The delegate captures newState and runs later, and it may change
                        // newState before storing it. _currentDiscoveryState is therefore written
                        // when the delegate runs, not when this method returns.
                        this.Dispatcher.BeginInvoke((Action)delegate ()
                    {                        
                            ActivityIndicator.Visibility = activityIndicatorVisibility;
                            // Storing COMPLETE rather than NoPrintersFound means a later
                            // NoPrintersFound update takes the early return, so the not-found row
                            // and its animation appear only once.
                            if (_currentDiscoveryState == DiscoveryState.ACTIVE && newState == DiscoveryState.NoPrintersFound)
                            {//transition between 1-2 
                                PrinterNotFoundGrid.Visibility = printerNotFoundRowVisibility;
                                Storyboard sb = this.Resources["DiscoveryCompleteAnimation"] as Storyboard;
                                if (sb != null)
                                {
                                    sb.Begin();
                                }
                                newState = DiscoveryState.COMPLETE;
                            }
                            else
                            {
                                PrinterNotFoundGrid.Visibility = printerNotFoundRowVisibility;
                            }
                            _currentDiscoveryState = newState;
                      
                    });

                    break;
                // For any other requested state, both indicators are removed and
                // _currentDiscoveryState keeps its old value.
                default:
                    _svcs.EnsureDispatch(new Action(() =>
                        {
                            RemoveDiscoveringPrintersElements();
                            RemovePrinterNotFoundElements();
                        })
                    );
                    break;
            }
        }
       
        public void ProcessCloseRequest()
        {
            OnCloseRequest();
        }

        /// <summary>
        /// Height and Width are always assigned, and their NaN defaults mean auto-size in WPF, so a
        /// call without them resets any fixed size. Margin and cursor change only when they are
        /// given.
        /// </summary>
        private void SetFrameworkElementValues<T>(ref T element, string name = "", HorizontalAlignment horizontal = HorizontalAlignment.Stretch, VerticalAlignment vertical = VerticalAlignment.Stretch, double height = double.NaN, double width = double.NaN, Thickness? margin = null, bool focusable = false, Cursor cursor = null) where T : FrameworkElement
        {
            element.Name = name;
            element.HorizontalAlignment = horizontal;
            element.VerticalAlignment = vertical;
            element.Height = height;
            element.Width = width;

            if (margin != null)
            {
                element.Margin = (Thickness)margin;
            }

            element.Focusable = focusable;

            if (cursor != null)
            {
                element.Cursor = cursor;
            }
        }

        /// <summary>
        /// Content is always overwritten, with an empty string by default. Font size and foreground
        /// are left alone unless they are given.
        /// </summary>
        private void SetLabelElementValues<T>(ref T label, string content = "", double fontSize = double.NaN, Brush foreground = null) where T : Label
        {
            label.Content = content;

            if (!double.IsNaN(fontSize))
            {
                label.FontSize = fontSize;
            }

            if (foreground != null)
            {
                label.Foreground = foreground;
            }
        }

        /// <summary>
        /// Follows the same rule as the label helper: the text is always replaced, the font size
        /// only when not NaN, and the foreground only when not null.
        /// </summary>
        private void SetTextBlockValues<T>(ref T textBlock, string text = "", double fontSize = double.NaN, Brush foreground = null) where T : TextBlock
        {
            textBlock.Text = text;

            if (!double.IsNaN(fontSize))
            {
                textBlock.FontSize = fontSize;
            }

            if (foreground != null)
            {
                textBlock.Foreground = foreground;
            }
        }

        private void SetImageValues<T>(ref T image, BitmapImage source = null) where T : Image
        {
            image.Source = source;
        }

        /// <summary>
        /// Adding an element that is already in the grid does nothing. Otherwise the attached Row
        /// and Column are set before the element joins the grid.
        /// </summary>
        private void AddUIElementToGrid(ref Grid grid, UIElement element, int column = 0, int row = 0)
        {
            if (grid.Children.Contains(element))
            {
                return;
            }

            Grid.SetColumn(element, column);
            Grid.SetRow(element, row);
            grid.Children.Add(element);
        }

        private void RemoveUIElementFromGrid(ref Grid grid, string elementName)
        {
            // The lookup is by element name, so if no element has that name, nothing is removed.
            UIElement element = (UIElement)LogicalTreeHelper.FindLogicalNode(grid, elementName);
            if (element != null)
            {
                grid.Children.Remove(element);
            }
        }

        /// <summary>
        /// Inserts elements to persent an indication to the user that we had no printers found
        /// </summary>
        public void InsertPrinterNotFoundElements()
        {
            // Checking Parent first keeps the button from being added while it sits in another
            // panel, which WPF would reject with an exception.
            if (dontSeeButton.Parent == null)
            {
                AddUIElementToGrid(ref PrinterNotFoundGrid, dontSeeButton, 0, 0);
            }
        }

        /// <summary>
        /// Removes elements to persent an indication to the user that we had no printers found
        /// </summary>
        public void RemovePrinterNotFoundElements()
        {
            // The grid is collapsed before the button goes, so the row disappears even if the
            // button cannot be found by name.
            PrinterNotFoundGrid.Visibility = Visibility.Collapsed;
            RemoveUIElementFromGrid(ref PrinterNotFoundGrid, "dontSeeButton");
        }

        /// <summary>
        /// Inserts elements to persent an indication to the user that we are discovering
        /// printers.
        /// </summary>
        public void InsertDiscoveringPrintersElements()
        {
            // Uses the same parent guard as the not-found button.
            if (activityStack.Parent == null)
                AddUIElementToGrid(ref ActivityIndicator, activityStack, 0, 0);
        }

        /// <summary>
        /// Removes elements to persent an indication to the user that we are discovering
        /// printers.
        /// </summary>
        public void RemoveDiscoveringPrintersElements()
        {
            // Relies on the activity stack's XAML name matching this string.
            RemoveUIElementFromGrid(ref ActivityIndicator, "activityStack");
        }
        #region EventHandler
        private bool Initialize()
        {

            // DataContext is set before the manager initializes, so bindings already target it. On
            // failure this returns false, and the Loaded handler exits the process.
            DataContext = _svcs;
            if (!_svcs.Initialize())
            {//this is a evil  /not-so-well designed GUI we have here
                //i can't return a wanted result from an void function that has a dependencty in initialize()
                Application.Current.Shutdown();
                return false;
            }
            // These handlers are attached only after a successful initialization, so the logo and
            // Escape do nothing before then.
            ObrefenLogo.MouseUp += new MouseButtonEventHandler(ObrefenLogo_MouseUp);
            PreviewKeyDown += new KeyEventHandler(OnPreviewKeyDown);

            return true;
        }

        private void ObrefenLogo_MouseUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {

            // Invoke runs App.MapColors synchronously on the UI thread before the About action is
            // raised.
            Application.Current.Dispatcher.Invoke((Action)delegate ()
            {
                App.MapColors();
            });
            _svcs.OnAbout();
        }

        private void OnPreviewKeyDown(object sender, KeyEventArgs e)
        {
            // PreviewKeyDown tunnels down from the window, so Escape reaches this handler even
            // when a child control has focus.
            if (e.Key == Key.Escape)
            {
                OnCloseRequest();
            }
        }

        /// <summary>
        /// If the manager allows shutdown, its shutdown work runs and the application shuts down
        /// even when that work throws. Otherwise the manager's ProcessCloseRequest handles the
        /// request, and no shutdown happens here.
        /// </summary>
        public void OnCloseRequest()
        {
            log.LogEvent("OnCloseRequest", false);
            if ( _svcs.OkToShutdown())
            {
                try
                {
                    log.LogEvent("Closing", false);
                    _svcs.ProcessShutdownRequest();
                }
                catch (Exception ex)
                {
                    log.LogEvent("OnCloseRequest error:" + ex.Message, false);
                    MeldeBex.ViewModel.EUWManager.ExDisp(ex, "OnCloseRequest");
                }
                Application.Current.Shutdown();
            }
            else
            {
                log.LogEvent("ProcessCloseRequest",false);
                 _svcs.ProcessCloseRequest();
            }
        }

        /// <summary>
        /// Closing the window is cancelled while shutdown is not allowed; when it is allowed, the
        /// same path as Escape runs.
        /// </summary>
        private void OnWindowClosing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            if (!_svcs.OkToShutdown())
            {
                e.Cancel = true;
                return;
            }
            OnCloseRequest();
        }

        private void OnMoreOptionsClick(object sender, RoutedEventArgs e)
        {
            if (MoreOptionsEvent != null)
            {
                MoreOptionsEvent(this, EventArgs.Empty);
            }
        }

        private void OnObrefenLogoKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Space)
            {
                _svcs.OnAbout();
                // Marking the key handled stops Space from reaching other handlers after the About
                // action.
                e.Handled = true;
            }
        }

        /// <summary>
        /// Raises the more options event when "Don't see your printer?" is clicked.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void DontSeePrinterClicked(object sender, RoutedEventArgs e)
        {
            MoreOptionsEvent?.Invoke(this, EventArgs.Empty);
        }
        #endregion
    }
}
