using System.Collections.Generic;
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using MeldeBex.ViewModel;

using static MeldeBex.TextResources.TextResources;

namespace MeldeBex.View
{
    /// <summary>
    /// Interaction logic for BeforeReadyUserControl.xaml
    /// </summary>
    public partial class BeforeReadyUserControl : UserControl, IView
    {
        public string TypeTag => this.GetType().Name;

        private BeforeReadyVM _viewModel;
        private IServices _svc;

        public BeforeReadyUserControl(IServices viewModelServices)
        {
            this.InitializeComponent();
            this._svc = viewModelServices;
            this.Loaded += BeforeReadyUserControl_Loaded;
        }

        /// <summary>
        /// Saves reference to viewmodel
        /// </summary>
        /// <param name="vm"></param>       
        public void SetViewModel(IViewModel vm)
        {
            this._viewModel = (BeforeReadyVM)vm;

            // Connect the UserControl to the viewmodel.
            this.DataContext = this._viewModel;
        }

        /// <summary>
        /// SetViewModel must have run before the control loads, because the margin is written to
        /// _viewModel.
        /// </summary>
        private void BeforeReadyUserControl_Loaded(object sender, RoutedEventArgs e)
        {
            // Set the keyboard focus so that pressing "ENTER" & "ESC" keys will trigger the proper commands.
            Keyboard.Focus(this.HeaderText);

            // Need to align shield icon with button left side.
            Vector offset = VisualTreeHelper.GetOffset(InstallButtonName);
            // GetOffset is measured from the visual parent. For example, X = 30 gives a left
            // margin of 9. Below 21 the margin is fixed at 2, so it never goes negative.
            Point pt = new Point(offset.X, offset.Y);
            if (pt.X >= 21)
            {
                _viewModel.ShieldIconMargin = new Thickness(pt.X - 21, 9, 0, 9);
            }
            else
            {
                _viewModel.ShieldIconMargin = new Thickness(2, 9, 0, 9);
            }
        }

        public bool IsExpandedView()
        {
            return false;
        }

        public void ResetViewSize()
        {
            // Not applicable.
        }

        /// <summary>
        /// If UI is not running with privilege, relaunch as admin.
        /// Then perform the requested operation for the selected printer
        /// </summary>
        private void OnQuickInstallClick(object sender, RoutedEventArgs e)
        {
            DradatiaState appState = this._svc.StateManager.GetCurrentState();
            IPrinterItem pthing = _svc.Printers.GetSelectedPrinter();

            // if the process is not running as admin - launch copy of self
            if (App.IsAppRunningAsAdmin == false)
            {
                // A relaunch happens only while the shield is shown. Without the shield, a
                // non-admin process goes straight on.
                if (_viewModel.ShieldIconVisibility == Visibility.Visible)
                {
                    string screenArgs = null;
                    // Screen id is 7 for an offline printer. Otherwise it is 5 for a driver update
                    // and 2 for anything else.
                    string screenID = pthing.Offline ? "7" :
                        ((_viewModel.Operation == UpdateType.UPDATE) ? "5" : "2");

                    // Outside NORMAL mode, screenArgs stays null.
                    if (_svc.CmdArgs.Mode == DRADATIAMode.NORMAL)
                    {
                        screenArgs = (pthing.Offline) ?
                            "-offlineinstall -autoaccept" :
                            $"-target={pthing.IpAddress} -mode=targeted -autoaccept";
                    }

                    var mapEvent = new Dictionary<string, string>()
                                                {
                                                    {"UserActionId", "133" },
                                                    {"ScreenNameId" ,screenID }
                                                };

                    // The event is flushed before RunAsAdmin instead of waiting for a later batch.
                    ViewUtility.Svcs.Telemetry.TrackEvent("Pageview", mapEvent);
                    ViewUtility.Svcs.Telemetry.Flush();

                    App.RunAsAdmin(screenArgs);
                }
            }

            // Nothing above returns after RunAsAdmin, so this step and the install below also run
            // in this process. InstallationItem must be set here because OnUpdate reads
            // CurrentInstallationData from it.
            ViewUtility.Svcs.StateManager.InstallationItem = ViewUtility.Svcs.Installation.InitializeInstallationItem(pthing);

            if (_viewModel.Operation == UpdateType.INSTALL)
            {
                pthing.OnQuickInstall();
            }
            else if (_viewModel.Operation == UpdateType.UPDATE)
            {
                // The queues are counted to see whether any offers the choice of a new queue or
                // an update (NEW_OR_UPDATE_AVAILABLE).
                int updateCount;
                int replaceCount;
                int choiceCount;
                int installedCount;
                bool recommendedInstalled;
                bool componentUpdateNeeded;

                ViewUtility.Svcs.Status.CountQueues(pthing, out updateCount, out replaceCount,
                                        out choiceCount, out installedCount, out recommendedInstalled, out componentUpdateNeeded);

                // Only choiceCount is used. Any queue that offers that choice opens the info window
                // instead of starting the update.
                if (choiceCount > 0)
                {
                    UpdateChoiceManager.SummonInfoWindow(pthing);
                }
                else
                {
                    pthing.OnUpdate(ViewUtility.Svcs.StateManager.InstallationItem.CurrentInstallationData, true, false);
                }
            }
            else
            {
                // Other operation values are only traced, and nothing is installed.
                Trace.WriteLine($"bad op={_viewModel.Operation}");
            }
        }

        private void OnCustomInstallClick(object sender, RoutedEventArgs e)
        {
            IPrinterItem pthing = _svc.Printers.GetSelectedPrinter();

            pthing.OnCustomInstall();
        }

        private void Image_MouseUp(object sender, MouseButtonEventArgs e)
        {
            UpdateChoiceManager.SummonInfoWindow(_svc.Printers.GetSelectedPrinter());
        }

        private void Image_KeyUp(object sender, KeyEventArgs e)
        {
            UpdateChoiceManager.SummonInfoWindow(_svc.Printers.GetSelectedPrinter());
        }

        /// <summary>
        /// Asks before installing new software and returns the dialog result. When the box is
        /// ticked, dialogId is stored as hidden, whichever button was pressed.
        /// </summary>
        private bool PromptForNewSoftware(IServices svc, string dialogId)
        {
            PromptDialogData diagDialogData = new PromptDialogData();
            diagDialogData.IsTwoButton = true;
            diagDialogData.HeaderText = IDS_NEW_SOFTWARE_INSTALL;
            // Any OS other than Windows 10 gets the Windows 7 text.
            diagDialogData.BodyText = (svc.Env.GetCurrentOSType() == OSTypes.Windows10) ? IDS_NEW_APP_WARNING_WIN_10 : IDS_NEW_APP_WARNING_WIN_7;
            diagDialogData.Button1Text = IDS_CONTINUE;
            diagDialogData.Button2Text = IDS_BACK;
            diagDialogData.IsDoNotShowAgain = true;
            diagDialogData.DoNotShowAgain = false;

            PromptDialog diag = new PromptDialog(diagDialogData);
            diag.Owner = Application.Current.MainWindow;

            // Don't want scheduled scans and other operations to interfere with dialog display or state
            svc.OnLaunchDialog();
            bool? res = diag.ShowDialog();
            // ShowDialog blocks until the dialog closes, so this always follows OnLaunchDialog
            // once the dialog is gone.
            svc.OnDismissDialog();

            // if do not show again is true, recall choice.
            if (diagDialogData.DoNotShowAgain)
            {
                svc.UserPreference.SetDialogAsHidden(dialogId);
            }

            return (bool)res;
        }

        private void InfoButton_Click(object sender, RoutedEventArgs e)
        {
            UpdateChoiceManager.SummonInfoWindow(_svc.Printers.GetSelectedPrinter());
        }
    }
}
