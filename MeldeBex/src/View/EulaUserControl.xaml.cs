namespace MeldeBex.View
{
    using System;
    using System.Net.Http;
    using System.Threading.Tasks;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Input;

    using System.Windows.Media;

    /// <summary>
    /// Interaction logic for EulaUserControl.xaml
    /// </summary>
    public partial class EulaUserControl : UserControl, IView
    {
        IServiceProvider serviceProvider;
        ILogEvent log;

        /// <summary>   Default constructor. </summary>
        public EulaUserControl(IServiceProvider sp, IServices viewModelServices)
        {
            this.serviceProvider = sp;
            this.log = sp.GetService(typeof(ILogEvent)) as ILogEvent;
            InitializeComponent();
            _svcs = viewModelServices;
            this.Loaded += EulaUserControl_Loaded;
        }

        /// <summary>   Sets the view model. </summary>
        ///
        /// <param name="vm">   The view model. </param>
        public void SetViewModel(IViewModel vm)
        {
            this.DataContext = vm; 
        }

        private void EulaUserControl_Loaded(object sender, RoutedEventArgs e)
        {
            // The text is built only on the first load; later Loaded events find children present
            // and skip it.
            if (EulaText.Children.Count == 0)
            {
                double width = this.ActualWidth;
                
                // A leading line break is added so the first block is empty and acts as top
                // spacing; each CRLF-separated paragraph becomes its own block.
                string [] eula = ("\r\n" + TextResources.TextResources.IDS_EULA).Split(new string [] { "\r\n" },StringSplitOptions.None);

                foreach (string paragraph in eula)
                {
                    TextBlock tb = new TextBlock
                    {
                        Text = paragraph,
                        Background = Application.Current.Resources["MainBackgroundColor"] as SolidColorBrush,
                        Foreground = Application.Current.Resources["MainForegroundColor"] as SolidColorBrush,
                        Width = width, Padding = new Thickness(20, 0, 30, 0), TextWrapping = TextWrapping.Wrap
                    };
                    this.EulaText.Children.Add(tb);
                }
            }

            // Focus goes to the scroll viewer so the keyboard can scroll the text straight away.
            Keyboard.Focus(this.scrollviewer);

            var uic = ViewUtility.Svcs as MeldeBex.ViewModel.EUWManager;

            if (uic.MainProcessing())
            {
                // Auto-accept comes from either the environment or the command line. An offline
                // install relaunched elevated has no printer chosen yet, so it opens the model
                // list; others open the printer list.
                if ((_svcs?.Env?.AutoAccept == true) || _svcs.CmdArgs.AutoAccept)
                {
                    if (_svcs.CmdArgs.OfflineInstall)
                    {
                        _svcs.StateManager.DetermineStartModeByCmdLineArgs(DradatiaState.ModelSelection);
                        return; // that's all
                    }

                    _svcs.StateManager.DetermineStartModeByCmdLineArgs(DradatiaState.DeviceSelectionScanning);
                }
            }
            else
            {
                // When main processing reports failure, the internet check is stopped before
                // closing so it does not outlive the window. A newer program is announced first,
                // and its download page opened when the manifest names one.
                if (uic.NewVersionPrompt != null)
                {
                    new PromptDialog(uic.NewVersionPrompt) { Owner = Application.Current.MainWindow }.ShowDialog();
                    if (!string.IsNullOrEmpty(uic.NewVersionPrompt.HyperlinkText))
                        System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo(uic.NewVersionPrompt.HyperlinkText));
                }
                uic.StopAccessInternetCheck();
                _svcs.OnCloseRequest();
            }
        }

        private readonly IServices _svcs;
        public string TypeTag
        {
            get
            {
                return GetType().Name;
            }
        }
        /// <summary>   Determines if we view is expanded. </summary>
        ///
        /// <returns>   True if the view is expanded. </returns>
        public bool IsExpandedView()
        {
            return false;
        }
        /// <summary>   Resets the view (window) size. </summary>
        public void ResetViewSize()
        {
        }

        private void OnAgreeButtonClick(object sender, RoutedEventArgs e)
        {
            ViewUtility.Logger.LogEvent("Agree", false);
            _svcs.StateManager.DetermineStartModeByCmdLineArgs(DradatiaState.DeviceSelectionScanning);
            // Reporting the acceptance runs on a worker thread so a slow network call cannot hold
            // up the UI.
            Task.Run ( () => { _svcs.Printers.TrackUserEulaAction(); });

        }

        private void OnDisagreeButtonClick(object sender, RoutedEventArgs e)
        {
            _svcs.OnCloseRequest();
        }
    }
}
