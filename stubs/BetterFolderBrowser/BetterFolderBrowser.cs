// Stand-in for the BetterFolderBrowser folder picker (namespace WK.Libraries.BetterFolderBrowserNS),
// which no package registry serves. Only the members MoreAddressBook calls are here; the dialog
// itself is WinForms' FolderBrowserDialog, which picks one folder.
using System.Windows.Forms;

namespace WK.Libraries.BetterFolderBrowserNS
{
    public class BetterFolderBrowser
    {
        /// <summary>
        /// The text shown above the folder tree.
        /// </summary>
        public string Title { get; set; }

        /// <summary>
        /// The folder the dialog starts at; empty starts at the default location.
        /// </summary>
        public string RootFolder { get; set; }

        /// <summary>
        /// FolderBrowserDialog picks one folder, so only false is served; true is refused.
        /// </summary>
        public bool Multiselect
        {
            get { return false; }
            set
            {
                if (value)
                    throw new System.NotSupportedException("Only one folder can be picked.");
            }
        }

        /// <summary>
        /// The picked folder once ShowDialog returns OK.
        /// </summary>
        public string SelectedFolder { get; private set; }

        public DialogResult ShowDialog()
        {
            using (var dialog = new FolderBrowserDialog())
            {
                dialog.Description = Title;
                dialog.SelectedPath = RootFolder ?? "";
                dialog.ShowNewFolderButton = true;
                DialogResult result = dialog.ShowDialog();
                if (result == DialogResult.OK)
                    SelectedFolder = dialog.SelectedPath;
                return result;
            }
        }
    }
}
