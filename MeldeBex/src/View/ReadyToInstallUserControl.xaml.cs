/*
 * Code-behind for the ready-to-install screen, bound to a ReadyToInstallVM that SetViewModel must
 * supply before any button is used. The quick-install button hands the selected item's queue to
 * its device together with PromptForNewSoftware, which shows a modal warning and reports the
 * user's choice. The custom-install button defers wholly to the device.
 */
using TextResources = MeldeBex.TextResources.TextResources;

namespace MeldeBex.View
{
    /// <summary>
    /// Interaction logic for ReadyToInstallUserControl.xaml
    /// </summary>
    public partial class ReadyToInstallUserControl : System.Windows.Controls.UserControl, IView
    {

        private ViewModel.ReadyToInstallVM _viewModel;

        public string TypeTag
        {
            get { return this.GetType().Name; }
        }

        public ReadyToInstallUserControl()
        {
            InitializeComponent();
            this.Loaded += new System.Windows.RoutedEventHandler(ReadyToInstallUserControl_Loaded);
        }

        public void SetViewModel(IViewModel vm)
        {
            // The cast throws InvalidCastException for any other view model type, and setting
            // DataContext makes the XAML bindings resolve against this view model.
            _viewModel = (ViewModel.ReadyToInstallVM)vm;
            this.DataContext = _viewModel;
        }

        private void ReadyToInstallUserControl_Loaded(object sender, System.Windows.RoutedEventArgs e)
        {
            // Moves keyboard focus to the header once the control has loaded.
            System.Windows.Input.Keyboard.Focus(HeaderText);
        }
        public bool IsExpandedView()
        {
            return false;
        }

        public void ResetViewSize()
        {
            
        }

        private void OnQuickInstallClick(object sender, System.Windows.RoutedEventArgs e)
        {
            // The quick path passes PromptForNewSoftware as the callback, so the device side
            // decides whether the new-app warning is shown and receives the user's answer.
            IQueueItem qi = _viewModel.SelectedItem.QueueToInstall;
            // SelectedItem must be non-null here, since it is dereferenced without a check.
            _viewModel.SelectedItem.QueueToInstall.Device.OnQueueActionInvoked(qi, PromptForNewSoftware);
        }

        private void OnCustomInstallClick(object sender, System.Windows.RoutedEventArgs e)
        {
            _viewModel.SelectedItem.QueueToInstall.Device.OnCustomInstall();
        }


        /// <summary>
        /// Shows the new-app warning as a modal two-button prompt and returns true only when the
        /// first button (Continue) closes it.
        /// </summary>
        private bool PromptForNewSoftware(IServices svc, string dialogId)
        {
            PromptDialog promptDialog;
            // Any OS type other than Windows10 gets the Windows 7 wording of the warning, and the
            // do-not-show-again box starts unchecked.
            var windowData = new PromptDialogData() {
                IsTwoButton = true,
                HeaderText = MeldeBex.TextResources.TextResources.IDS_NEW_SOFTWARE_INSTALL,
                BodyText = svc.Env.GetCurrentOSType() == OSTypes.Windows10 ? MeldeBex.TextResources.TextResources.IDS_NEW_APP_WARNING_WIN_10 : MeldeBex.TextResources.TextResources.IDS_NEW_APP_WARNING_WIN_7,
                Button1Text = MeldeBex.TextResources.TextResources.IDS_CONTINUE,
                Button2Text = MeldeBex.TextResources.TextResources.IDS_BACK,
                IsDoNotShowAgain = true,
                DoNotShowAgain = false

            };

            promptDialog = new PromptDialog(windowData);
            promptDialog.Owner = System.Windows.Application.Current.MainWindow;
            // OnLaunchDialog and OnDismissDialog bracket the blocking ShowDialog call, so the
            // services are told a modal dialog is open for exactly that span.
            svc.OnLaunchDialog();
            var result = promptDialog.ShowDialog();
            svc.OnDismissDialog();

            // The flag is read after the dialog closes and applies whichever button closed it, so
            // ticking the box and pressing Back still records dialogId as hidden.
            if (windowData.DoNotShowAgain)
            {
                svc.UserPreference.SetDialogAsHidden(dialogId);
            }
            return result.Value;
        }

    }
}
