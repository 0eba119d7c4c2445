/*
 * Code-behind for a list of queue items. On load, the list's height is set to fit all its rows.
 * Each row's buttons read the IQueueItem from their DataContext and hand it to that item's device
 * for a quick install, scan install, update or custom install. Quick install passes in a prompt
 * that shows a modal new-software warning and can record a do-not-show-again choice for the given
 * dialog id.
 */
using System.Windows.Controls;
using System.Windows;

namespace MeldeBex.View
{
    public partial class QueueListUserControl : UserControl
    {
        public QueueListUserControl()
        {
            InitializeComponent();
            Loaded += QueueListUserControl_Loaded;
        }
        /// <summary>
        /// Example: with a QueueItemHeight resource of 40 and 3 items, Height becomes 120. The
        /// count is read once, at load, so items added later don't resize the list.
        /// </summary>
        private void QueueListUserControl_Loaded(object sender, System.Windows.RoutedEventArgs e)
        {
            // Set the height of the list to the size of all its items.
            Height = (double)FindResource("QueueItemHeight") * QueueList.Items.Count;
        }

        /// <summary>
        /// Builds a two-button warning whose body text is the Windows 10 variant on Windows 10 and
        /// the Windows 7 variant on any other OS. It returns the dialog's result.
        /// </summary>
        private bool PromptForNewSoftware(IServices svc, string dialogId)
        {
            PromptDialogData upData = new PromptDialogData()
            {
                IsTwoButton  = true,
                HeaderText   = MeldeBex.TextResources.TextResources.IDS_NEW_SOFTWARE_INSTALL,
                BodyText     = (svc.Env.GetCurrentOSType() == OSTypes.Windows10) ? MeldeBex.TextResources.TextResources.IDS_NEW_APP_WARNING_WIN_10 : MeldeBex.TextResources.TextResources.IDS_NEW_APP_WARNING_WIN_7,
                Button1Text  = MeldeBex.TextResources.TextResources.IDS_CONTINUE,
                Button2Text  = MeldeBex.TextResources.TextResources.IDS_BACK,
                IsDoNotShowAgain = true,
                DoNotShowAgain = false
            };
            PromptDialog dlg = new PromptDialog(upData);
            // Making the main window the owner keeps this modal dialog over it.
            dlg.Owner = Application.Current.MainWindow;
            // svc is told before and after the modal dialog, so it brackets the whole time the
            // dialog is shown.
            svc.OnLaunchDialog();
            bool ret = (bool)dlg.ShowDialog();
            svc.OnDismissDialog();
            if (upData.DoNotShowAgain)
            {  // update the preferences if the dialog contains the _showThisDialog_checkbox and the user has checked it.
                svc.UserPreference.SetDialogAsHidden(dialogId);
            }
            return ret;
        }

        private void OnQuickInstallClick(object sender, RoutedEventArgs e)
        {
            IQueueItem q = (sender as Button).DataContext as IQueueItem;
            // Passes PromptForNewSoftware as a callback, so the device decides whether the warning
            // is shown.
            q.Device.OnQueueActionInvoked(q, PromptForNewSoftware);
        }

       

        private void OnInstallScanClick(object sender, RoutedEventArgs e)
        {
            IQueueItem q = (sender as Button).DataContext as IQueueItem;
            // If the row's DataContext isn't a queue item, the click does nothing.
            if (q != null)
            {
                q.Device.OnInstallScan(q);
            }
        }

        private void OnUpdateClick(object sender, RoutedEventArgs e)
        {
            IQueueItem q = (sender as Button).DataContext as IQueueItem;
            if (q == null)
            {
                return;
            }
            // OnUpdate reads the installation data of the item set up for this printer.
            ViewUtility.Svcs.StateManager.InstallationItem = ViewUtility.Svcs.Installation.InitializeInstallationItem(q.Device);
            q.Device.OnUpdate(ViewUtility.Svcs.StateManager.InstallationItem.CurrentInstallationData, true, false);
        }

        private void OnCustomInstallClick(object sender, RoutedEventArgs e)
        {
            IQueueItem q = (sender as Button).DataContext as IQueueItem;
            // The device handles the custom install, and no queue item is passed.
            q.Device.OnCustomInstall();
        }
    }
}
