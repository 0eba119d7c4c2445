/*
 * Shows the dialog that asks the user how to bring a printer's queues up to date, and passes the
 * answer to the printer's update call. SummonInfoWindow first makes sure the printer has a driver
 * to install and the state manager has an installation item. It then counts the printer's queues
 * and picks one of three prompts from those counts: update only, replace with a keep-old-queues
 * option, or a two-choice prompt. The two-choice prompt keeps its choices in a static list that
 * ChoiceHandler reads whenever a radio button changes, so the handler works only after that list
 * has been built.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using System.Windows;
using System.Windows.Controls;
using MeldeBex.View;
using MeldeBex.TextResources;

namespace MeldeBex.ViewModel
{
    internal class UpdateChoiceManager
    {
        /// <summary>
        /// Choices of the latest two-choice prompt, by position: index 0 is the recommended install
        /// and index 1 is updating existing queues. It stays null until that prompt is first built,
        /// and both ChoiceHandler and the confirm handling read it by index.
        /// </summary>
        private static List<IChoice> globalChoices;

        /// <summary>
        /// Set to true each time the info window is summoned; nothing in this class sets it back to
        /// false.
        /// </summary>
        public static bool GettingInfo
        { get; set;}

        /// <summary>
        /// Minimal IChoice that carries a display label and whether it is selected.
        /// </summary>
        private class Choice : IChoice
        {
            public string Name{ get; set;}
            public bool Chosen{ get; set;}
        }

        public static void SummonInfoWindow(IPrinterItem printer)
        {
            GettingInfo = true;
            string driverVersion = string.Empty;

            // A driver is chosen only when none is set yet, so an earlier selection is kept.
            if (printer.DriverToInstall == null)
            {
                printer.DriverToInstall = ViewUtility.Svcs.DriverSelection.ChooseDriver(printer);
            }

            IDriverItem driverToInstall = printer.DriverToInstall;
            // With a null driver both parts are empty, and the label becomes a single space.
            driverVersion = $"{driverToInstall?.PlatformVersion} {driverToInstall?.DriverPdl}";

            // The installation item is created once and reused, because every branch below reads
            // its CurrentInstallationData.
            if (ViewUtility.Svcs.StateManager.InstallationItem == null)
            {
                ViewUtility.Svcs.StateManager.InstallationItem = ViewUtility.Svcs.Installation.InitializeInstallationItem(printer); 
            }

            // Worked case: updateCount 0, installedCount 0, choiceCount 0, replaceCount 2 and no
            // component update fails the first test and gets the replace prompt. With choiceCount
            // 1, replaceCount 0 and the recommended driver not installed, both tests fail and the
            // two-choice prompt is shown.
            ViewUtility.Svcs.Status.CountQueues(printer, out int updateCount, out int replaceCount, out int choiceCount, out int installedCount, out bool recommendedInstalled, out bool componentUpdateNeeded);

            // Update-only prompt when queues have updates or are installed and none offers a
            // choice, when some offer a choice and the recommended driver is installed, or when
            // none offers a choice or has updates and a component update is needed.
            if (((updateCount > 0 || installedCount > 0) && (choiceCount == 0)) || ((choiceCount > 0) && recommendedInstalled) || ((choiceCount == 0) && (updateCount == 0) && componentUpdateNeeded))
            {
                ViewUtility.Svcs.Telemetry.TrackEvent("Pageview", new Dictionary<string, string> { { "ScreenNameId", "8" } });
                // The shield icon and the first button's image and text margins are enabled only
                // when the app is not elevated, to mark that confirming leads to RunAsAdmin.
                PromptDialog checkDialog = new PromptDialog(new PromptDialogData
                {
                    IsTwoButton = true,
                    HeaderText = TextResources.TextResources.IDS_NEW_VERSION_AVAILABLE,
                    BodyText = TextResources.TextResources.IDS_UPDATE_TO_THE_LATEST,
                    Button1Text = TextResources.TextResources.IDS_UPDATE,
                    Button2Text = TextResources.TextResources.IDS_CANCEL,
                    ISDialogShieldIconVisibility = !App.IsAppRunningAsAdmin,
                    IsDialogButton1ImageMargin = !App.IsAppRunningAsAdmin,
                    IsDialogButton1TextMargin = !App.IsAppRunningAsAdmin,
                });
                var dialogResult = checkDialog.ShowDialog();
                // ShowDialog returns a nullable bool, and only an explicit true counts as
                // confirmation; false or null means nothing is done.
                if (dialogResult.HasValue && dialogResult.Value)
                {
                    if (App.IsAppRunningAsAdmin == false)
                    {
                        // Flush is called before RunAsAdmin so the tracked event is pushed out
                        // ahead of the relaunch.
                        ViewUtility.Svcs.Telemetry.TrackEvent("Pageview", new Dictionary<string, string> { { "UserActionId", "133" }, { "ScreenNameId", "6" } });
                        ViewUtility.Svcs.Telemetry.Flush();
                        // Relaunch with elevated rights
                        App.RunAsAdmin(null);
                    }
                    // This prompt passes fixed values, true and false, where the other two prompts
                    // pass values taken from the dialog.
                    printer.OnUpdate(ViewUtility.Svcs.StateManager.InstallationItem.CurrentInstallationData, true, false);
                }
            }
            else if (replaceCount > 0 && (updateCount == 0))
            {
                // Queues to replace and none with updates.
                ViewUtility.Svcs.Telemetry.TrackEvent("Pageview", new Dictionary<string, string> { { "ScreenNameId", "6" } });
                // Queues to replace only: install the recommended driver, with an option to keep the
                // old queues.
                PromptDialogData data = new PromptDialogData
                {
                    IsTwoButton = true,
                    HeaderText = TextResources.TextResources.IDS_RECOMMENDED_UPDATE_AVAILABLE,
                    BodyText = String.Format(TextResources.TextResources.IDS_WE_RECOMMEND_INSTALLING_NEW, driverVersion),
                    Button1Text = TextResources.TextResources.IDS_INSTALL,
                    Button2Text = TextResources.TextResources.IDS_CANCEL,
                    OptionText = TextResources.TextResources.IDS_KEEP_OLD_QUEUES
                };
                PromptDialog checkDialog = new PromptDialog(data);
                var newDialogResult = checkDialog.ShowDialog();
                if (newDialogResult.HasValue && newDialogResult.Value)
                {
                    // OptionValue is read from the same data object handed to the dialog, which is
                    // paired with the keep-old-queues OptionText.
                    printer.OnUpdate(ViewUtility.Svcs.StateManager.InstallationItem.CurrentInstallationData, false, data.OptionValue);
                }
            }
            else
            {
                ViewUtility.Svcs.Telemetry.TrackEvent("Pageview", new Dictionary<string, string> { { "ScreenNameId", "6" } });

                bool v4IppClassForArmSettingEnforced = false;
                // Only an elevated run on an ARM64 device whose driver targets V4 enforces the IPP
                // class driver: it replaces the version label and drops the keep-old-queues
                // option.
                if (App.IsAppRunningAsAdmin && driverToInstall != null && driverToInstall.PlatformVersion == PlatformVersion.V4 && ViewUtility.Svcs.Env.IsArm64Device())
                {
                    driverVersion = "V4 IPP class driver";
                    v4IppClassForArmSettingEnforced = true;
                }

                // The list is rebuilt on every call, with the recommended install preselected, so
                // ChoiceHandler always sees this prompt's choices.
                globalChoices = new List<IChoice>()
                {
                    new Choice()
                    {
                        Name = String.Format(TextResources.TextResources.IDS_INSTALL_SW_RECOMMENDED, driverVersion),
                        Chosen = true
                    },
                    new Choice()
                    {
                        Name = TextResources.TextResources.IDS_UPDATE_EXISTING,
                        Chosen = false
                    }
                };
                // In the enforced case OptionText is null, so no keep-old-queues text is supplied;
                // ChoiceChanged connects the radio buttons to ChoiceHandler.
                PromptDialogData multiChoicedata = new PromptDialogData
                {
                    IsTwoButton = true,
                    HeaderText = TextResources.TextResources.IDS_RECOMMENDED_UPDATE_AVAILABLE,
                    BodyText = String.Format(TextResources.TextResources.IDS_WE_RECOMMEND_INSTALLING_NEW, driverVersion),
                    Button1Text = TextResources.TextResources.IDS_INSTALL,
                    Button2Text = TextResources.TextResources.IDS_CANCEL,
                    OptionText = v4IppClassForArmSettingEnforced ? null : TextResources.TextResources.IDS_KEEP_OLD_QUEUES,
                    Choices = globalChoices,
                    ChoiceChanged = ChoiceHandler
                };
                PromptDialog multiChoiceCheckDialog = new PromptDialog(multiChoicedata);
                var multiChoiceDialogResult = multiChoiceCheckDialog.ShowDialog();
                if (multiChoiceDialogResult.HasValue && multiChoiceDialogResult.Value)
                {
                    if (v4IppClassForArmSettingEnforced)
                    {
                        // In the enforced case the arguments are fixed at false and true, whatever
                        // radio choice the user made.
                        printer.OnUpdate(ViewUtility.Svcs.StateManager.InstallationItem.CurrentInstallationData, false, true);
                    }
                    else if (v4IppClassForArmSettingEnforced == false)
                    {
                        // The second argument is true only when "update existing" is the chosen
                        // entry.
                        printer.OnUpdate(ViewUtility.Svcs.StateManager.InstallationItem.CurrentInstallationData, globalChoices[1].Chosen, multiChoicedata.OptionValue);
                    }
                }
            }
        }

        /// <summary>
        /// Anything that is not a RadioButton is ignored. Otherwise the handler finds Button1 and
        /// OptionCheck by name in the radio button's window and relabels and shows them to match
        /// the static choice list. If neither choice is marked, nothing changes.
        /// </summary>
        private static void ChoiceHandler (object radio)
        {
            var radioButton = radio as RadioButton;
            if (radioButton == null)
            {
                return;
            }
            var dialogWindow = Window.GetWindow(radioButton);
            var button = LogicalTreeHelper.FindLogicalNode(dialogWindow, "Button1");
            var optionCheck = LogicalTreeHelper.FindLogicalNode(dialogWindow, "OptionCheck");

            // The checkbox stays hidden while the recommended label names an IPP class driver: for
            // example, a label with "V4 IPP class driver" lowercases to contain "ipp class", so it
            // is collapsed.
            if (globalChoices[0].Chosen)
            {
                (button as Button).Content = TextResources.TextResources.IDS_INSTALL;
                (optionCheck as CheckBox).Visibility = globalChoices[0].Name.ToLower().Contains("ipp class") ? Visibility.Collapsed : Visibility.Visible;
            }
            else if (globalChoices[1].Chosen)
            {
                (button as Button).Content = TextResources.TextResources.IDS_UPDATE;
                (optionCheck as CheckBox).Visibility = Visibility.Collapsed;
            }
        }
    }
}
