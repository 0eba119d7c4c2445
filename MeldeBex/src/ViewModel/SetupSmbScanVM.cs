/*
 * Drives a three-page form that sets up scanning from the selected printer to a folder share, runs
 * the setup off the UI thread and routes the outcome to the next screen. Initialize fills defaults
 * from the selected printer and the default SMB settings. Next gathers the form into a parameter
 * dictionary, asks for credentials, and starts a task that calls SetupSmbScan. That task pushes
 * its result into the inputs collection, whose change handler records telemetry and sets
 * setupResult before changing state. Refresh later reads setupResult to ask for credentials again,
 * offer a fix for other failures, or finish after a skip.
 */
using System;
using System.ComponentModel;
using System.Threading.Tasks;
using System.Windows;
using MeldeBex.TextResources;
using MeldeBex.View;
using System.Windows.Forms;
using System.Text.RegularExpressions;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Collections.Generic;
using System.Management.Automation;
using System.Management.Automation.Runspaces;
using System.Management;

namespace MeldeBex.ViewModel
{
    public class SetupSmbScanVM : StatusBaseVM, IViewModel, INotifyPropertyChanged
    {
        /// <summary>
        /// Outcome of the last setup attempt, written by the inputs handler, FixFailure and
        /// Refresh; Refresh acts on it and puts failures back to INIT before retrying, so each
        /// result is handled once.
        /// </summary>
        private SetupResult setupResult;

        /// <summary>
        /// Hand-off point from the background setup task: each entry pairs the directory returned
        /// by SetupSmbScan with the same parameter dictionary that was passed to it, so any status
        /// written into that dictionary travels along.
        /// </summary>
        public ObservableCollection<Tuple<string,Dictionary<string,string>>> inputs = new ObservableCollection<Tuple<string,Dictionary<string,string>>>();
        
        public SetupSmbScanVM(IServiceProvider sp, IServices viewModelServices) : base(sp, viewModelServices)
        {
            serviceProvider = sp;
            log = sp.GetService(typeof(ILogEvent)) as ILogEvent;
            // The handler subscribed here is what turns a finished background setup into telemetry
            // and a state change.
            inputs.CollectionChanged += Inputs_CollectionChanged;

        }

        private void Inputs_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // Logs every change, including the Remove raised by RemoveAt below; only an Add is
            // processed, so removing the entry does not start a second pass.
            log.LogEvent($"Inputs_CollectionChanged {e.Action} len={inputs.Count}", false);
            foreach (var t in inputs)
            {
                log.LogEvent($"{t.Item1}", false);
            }
            if (e.Action == NotifyCollectionChangedAction.Add)
            {
                // Takes the oldest entry and removes it, so the collection works as a queue; the
                // handler runs on the thread that called Add, which for Next is the background
                // task.
                Tuple<string, Dictionary<string, string>> t = inputs[0];
                string scanDirectory = t.Item1;
                Dictionary<string,string> parms = t.Item2;
                inputs.RemoveAt(0);
                // A non-empty directory means success; null or empty means failure, and the reason
                // is read from parms["Status"].
                if (!string.IsNullOrEmpty(scanDirectory))
                {
                    // On success the telemetry event is sent from the current thread, while the
                    // result and the state change go through EnsureDispatch. UserActionId is "4"
                    // when the current installation is a custom install, otherwise "3".
                    Dictionary<string, string> telemetry = new Dictionary<string, string>
                    {
                        {"InstallName", "Scan To"},
                        {"InstallVersion", _svc.OperatingSystem.AboutVersion},
                        {"Status", "SUCCESS"},
                        {"ProductModel", _svc.StateManager.InstallationItem.PrinterItem.ModelName},
                        {"UserActionId",  _svc.StateManager.InstallationItem.CurrentInstallationData.CustomInstall ? "4" : "3" },
                    };
                    _svc.Telemetry.TrackEvent("Install", telemetry);
                    _svc.EnsureDispatch(() =>
                    {
                        setupResult = SetupResult.SUCCESS;
                        _svc.StateManager.InstallationItem.PushScanStatus = InstallationStatus.SUCCESS;
                        _svc.StateManager.GoToState(DradatiaState.InstallationComplete);
                    });
                }
                else
                {
                    _svc.EnsureDispatch(() =>
                    {
                        // Maps the status text to a result: "login" gives BAD_CREDENTIALS,
                        // "bookfull" BOOK_FULL, "duplicatedisplayname" DUPLICATE_DISPLAY_NAME, and
                        // anything else, including the "init" that Next put there if it was never
                        // changed, gives ERROR.
                        if (parms["Status"] == "login")
                        {
                            setupResult = SetupResult.BAD_CREDENTIALS;
                        }
                        else if (parms["Status"] == "bookfull")
                        {
                            setupResult = SetupResult.BOOK_FULL;
                        }
                        else if (parms["Status"] == "duplicatedisplayname")
                        {
                            setupResult = SetupResult.DUPLICATE_DISPLAY_NAME;
                        }
                        else
                        {
                            setupResult = SetupResult.ERROR;
                        }
                        _svc.StateManager.InstallationItem.PushScanStatus = InstallationStatus.FAILURE;

                        // The failure status is "FAILURE - " plus the enum name, for example
                        // "FAILURE - BOOK_FULL".
                        Dictionary<string, string> telemetry = new Dictionary<string, string>
                        {
                            {"InstallName", "Scan To"},
                            {"InstallVersion", _svc.OperatingSystem.AboutVersion},
                            {"ProductModel", _svc.StateManager.InstallationItem.PrinterItem.ModelName},
                            {"Status", "FAILURE - " + setupResult.ToString()},
                            {"UserActionId",  _svc.StateManager.InstallationItem.CurrentInstallationData.CustomInstall ? "4" : "3" },
                        };
                        _svc.Telemetry.TrackEvent("Install", telemetry);
                        // Returns to the path screen instead of completing; setupResult now holds
                        // the failure for Refresh to act on.
                        _svc.StateManager.GoToState(DradatiaState.SetupSmbScanPath);
                    });
                }
            }
        }

        /// <summary>
        /// Fills the form defaults: the status text, the selected printer's name, model and
        /// address, the default document root, the login name and page 1.
        /// </summary>
        protected override void Initialize()
        {
            _currentStatusState = StatusState.STATUS_SETTING_UP_SCAN_TO;

            SelectedItem = _svc.Printers.GetSelectedPrinter();
            Dictionary<string, string> defaultSmb = _svc.Installation.DefaultSmbScan(SelectedItem);
            // TryGetValue leaves val null when the defaults have no "ScanDocumentRoot", so the
            // root then starts null.
            defaultSmb.TryGetValue("ScanDocumentRoot", out string val);
            ScanDocumentRoot = val;
            DeviceName = SelectedItem?.DisplayName;
            DeviceTypeString = SelectedItem?.ModelName;
            IpAddress = SelectedItem?.IpAddress;
            string sanitizedName = Regex.Replace(DeviceName, "[^a-z]", "");
            // The login name is built from the environment as domain, backslash, user; for example
            // USERDOMAIN "OFFICE" and USERNAME "kim" give "OFFICE\kim".
            ScanLoginName = Environment.GetEnvironmentVariable("USERDOMAIN") + "\\" + Environment.GetEnvironmentVariable("USERNAME");
            // The setter raises the page visibility change events only when the value differs from
            // the current page.
            PageNumber = 1;
        }

        /// <summary>
        /// Error text handed to the credentials dialog; static, so it is shared by every instance
        /// of this class. Refresh clears it and sets it only for bad credentials, and Next clears
        /// it once the dialog closes.
        /// </summary>
        static private string credentialMessage = "";
        /// <summary>
        /// INIT means no result is pending; SKIP means the user gave up after a failure, and
        /// Refresh then goes straight to completion.
        /// </summary>
        private enum SetupResult
        {
            INIT,
            SUCCESS,
            BAD_CREDENTIALS,
            ERROR,
            DUPLICATE_DISPLAY_NAME,
            BOOK_FULL,
            SKIP
        }

        private string _FirstName;
        public string FirstName
        {
            get
            {
                return _FirstName;
            }
            set
            {
                // Setting either name recomputes DisplayName and NickName; an unchanged value does
                // nothing.
                if (value != _FirstName)
                {
                    _FirstName = value;
                    DefaultDisplayName();
                }
            }
        }

        private string _LastName;
        public string LastName
        {
            get
            {
                return _LastName;
            }
            set
            {
                if (value != _LastName)
                {
                    _LastName = value;
                    DefaultDisplayName();
                }
            }
        }

        /// <summary>
        /// Derives the display name from the two name fields: last name "Ruiz" and first name "Ana"
        /// give "Ruiz, Ana", a blank last name gives the first name alone, and a blank first name
        /// gives the last name. With both blank, DisplayName takes the first name as it is. The
        /// change events are raised here because DisplayName and NickName are plain
        /// auto-properties.
        /// </summary>
        private void DefaultDisplayName()
        {
            if (string.IsNullOrWhiteSpace(LastName))
            {
                DisplayName = FirstName;
            }
            else if (string.IsNullOrWhiteSpace(FirstName))
            {
                DisplayName = LastName;
            }
            else
            {
                DisplayName = LastName + ", " + FirstName; 
            }
            NickName = DisplayName;
            OnPropertyChanged(nameof(DisplayName));
            OnPropertyChanged(nameof(NickName));
            OnPropertyChanged(nameof(CanContinue));
            OnPropertyChanged(nameof(LastName));
            OnPropertyChanged(nameof(FirstName));
        }
        /// <summary>
        /// True once DisplayName has at least one character; whitespace counts, since IsNullOrEmpty
        /// is used.
        /// </summary>
        public bool CanContinue
        {
            get
            {
                return !string.IsNullOrEmpty(DisplayName);
            }
        }
        /// <summary>
        /// These plain properties raise no change events of their own; DisplayName and NickName are
        /// announced by DefaultDisplayName.
        /// </summary>
        public string DisplayName { get; set; }
        public string NickName { get; set; }
        public string EmailAddress { get; set; }   
        public string FaxNumber { get; set; }
        public string Company { get; set; }
        /// <summary>
        /// Always a fixed subfolder under the chosen root; a null root gives "\Obrefen Scans".
        /// </summary>
        public string ScanDocumentPath {
            get {
                return ScanDocumentRoot + "\\Obrefen Scans"; 
            } 
        }
        private string _ScanDocumentRoot;
        public string ScanDocumentRoot {
            get
            {
                return _ScanDocumentRoot;
            }
            set
            {
                // Changing the root also announces ScanDocumentPath, because that path is computed
                // from it.
                if (value != _ScanDocumentRoot)
                {
                    _ScanDocumentRoot = value;
                    OnPropertyChanged(nameof(ScanDocumentRoot));
                    OnPropertyChanged(nameof(ScanDocumentPath));
                }
            }
        }

        public string ScanSMBShare { get; set; }
        public string ScanLoginName { get; set; }
        public string ScanLoginPassword { get; set; }

        /// <summary>
        /// Form page; each visibility getter compares it against 1, 2 or 3, so any other value
        /// collapses all three pages and keeps the Next button visible.
        /// </summary>
        private int _PageNumber;
        public int PageNumber
        {
            get
            {
                return _PageNumber;
            }
            set
            {
                if (value != _PageNumber)
                {
                    _PageNumber = value;
                    OnPropertyChanged(nameof(PageNumber));
                    OnPropertyChanged(nameof(NextVisibility));
                    OnPropertyChanged(nameof(Page1Visibility));
                    OnPropertyChanged(nameof(Page2Visibility));
                    OnPropertyChanged(nameof(Page3Visibility));
                }
            }
        }
        /// <summary>
        /// Hides the Next button on the last page, 3; on pages 1 and 2 it stays visible.
        /// </summary>
        public Visibility NextVisibility
        {
            get
            {
                return PageNumber == 3 ? Visibility.Collapsed : Visibility.Visible;
            }
        }
        public Visibility Page1Visibility
        {
            get
            {
                return PageNumber == 1 ? Visibility.Visible : Visibility.Collapsed;
            }
        }
        public Visibility Page2Visibility
        {
            get
            {
                return PageNumber == 2 ? Visibility.Visible : Visibility.Collapsed;
            }
        }
        public Visibility Page3Visibility
        {
            get
            {
                return PageNumber == 3 ? Visibility.Visible : Visibility.Collapsed;
            }
        }

        /// <summary>
        /// Acts on the stored setup result when the screen is shown again. INIT and SUCCESS need
        /// nothing; BAD_CREDENTIALS sets the error text and calls Next, which reopens the
        /// credentials dialog showing that text; SKIP finishes; any other result is reset to INIT
        /// and passed to FixFailure.
        /// </summary>
        public override void Refresh()
        {
            base.Refresh();
            credentialMessage = "";
            if (setupResult == SetupResult.INIT || setupResult == SetupResult.SUCCESS)
            {
                return;
            }
            if (setupResult == SetupResult.BAD_CREDENTIALS)
            {
                credentialMessage = TextResources.TextResources.IDS_UNABLE_TO_VALIDATE;
                // Reset before Next, so a later Refresh does not repeat the retry for the same
                // result.
                setupResult = SetupResult.INIT;
                Next();
                return;
            }
            if (setupResult == SetupResult.SKIP)
            {
                _svc.StateManager.GoToState(DradatiaState.InstallationComplete);
                return;
            }
            // The cause is kept in a local because setupResult is reset before FixFailure shows
            // its dialog.
            SetupResult cause = setupResult;
            setupResult = SetupResult.INIT;
            FixFailure(cause);
        }

        /// <summary>
        /// Reports the skip in telemetry and moves straight to completion without running the
        /// setup.
        /// </summary>
        public void Skip()
        {
            Dictionary<string, string> telemetry = new Dictionary<string, string>
            {
                {"InstallName", "Scan To"},
                {"InstallVersion", _svc.OperatingSystem.AboutVersion},
                {"ProductModel", _svc.StateManager.InstallationItem.PrinterItem.ModelName},
                {"Status", "SKIP"},
                {"UserActionId",  _svc.StateManager.InstallationItem.CurrentInstallationData.CustomInstall ? "4" : "3" },
            };
            _svc.Telemetry.TrackEvent("Install", telemetry);
            _svc.StateManager.GoToState(DradatiaState.InstallationComplete);
        }

        /// <summary>
        /// Packs the form into the parameter dictionary, shows the credentials dialog, and on OK
        /// starts the setup on a background task and moves to the status screen; Cancel returns
        /// with nothing started. "bugs" carries the text of the manifest root's "bugs" element, or
        /// an empty string when that element is absent.
        /// </summary>
        public void Next()
        {
            Dictionary<string, string> parms = new Dictionary<string, string>
            {
                ["FirstName"] = FirstName,
                ["LastName"] = LastName,
                ["ScanSMBShare"] = ScanSMBShare,
                ["ScanDocumentRoot"] = ScanDocumentRoot, 
                ["ScanDocumentPath"] = ScanDocumentPath, 
                ["ScanLoginName"] = ScanLoginName,
                ["ScanLoginPassword"] = ScanLoginPassword,
                ["DisplayName"] = DisplayName,
                ["ScanNickName"] = DisplayName,
                ["E-mailAddress"] = EmailAddress,   
                ["Company"] = Company, 
                ["FaxNumber"] = FaxNumber,
                ["Status"] = "init",
                ["bugs"] = _svc.Manifest.Xml.Root.Element("bugs")?.Value ?? ""
            };

            // Captured by the task, which fills it with the setup's result before queueing it.
            string scanDirectory = null;

            // The dialog gets this view model and the current error text; share, login and
            // password are read again from the properties after OK, since the snapshot above was
            // taken before the dialog opened.
            var d = new CredentialsDialog(this)
            {
                Owner = System.Windows.Application.Current.MainWindow,
                ErrorMessage = { Text = credentialMessage }
            };
            bool? ok = d.ShowDialog();
            credentialMessage = "";
            if (ok == true)
            {
                parms["ScanSMBShare"] = ScanSMBShare;
                parms["ScanLoginName"] = ScanLoginName;
                parms["ScanLoginPassword"] = ScanLoginPassword;
            }
            else
            {
                return;
            }

            // The setup call runs off the UI thread; its result reaches the UI only through inputs
            // and the change handler.
            Task t = new Task(() =>
            {
                scanDirectory = _svc.Installation.SetupSmbScan(SelectedItem, parms);
                inputs.Add(new Tuple<string, Dictionary<string, string>>(scanDirectory, parms));
            });
            t.Start();
            StatusDisplayString = TextResources.TextResources.IDS_SETUP_SCAN_TO;
            // A fresh pair, so the status screen shows this view model and not one cached by an
            // earlier scan setup.
            _svc.StateManager.GoToState(DradatiaState.SetupSmbScan, true, true);
        }

        /// <summary>
        /// Shows why the setup failed and lets the user fix the data or give up: a duplicate
        /// display name and a full address book get their own text, every other cause the general
        /// failure text.
        /// </summary>
        private void FixFailure(SetupResult cause)
        {
            FailureDialog d = new FailureDialog(this)
            {
                Owner = System.Windows.Application.Current.MainWindow,
            };
            if (cause == SetupResult.DUPLICATE_DISPLAY_NAME)
            {
                d.Cause = TextResources.TextResources.IDS_DISPLAY_NAME_ALREADY_EXISTS;
            } else if (cause == SetupResult.BOOK_FULL)
            {
                d.Cause = TextResources.TextResources.IDS_DAB_IS_FULL;
            } else
            {
                d.Cause = TextResources.TextResources.IDS_UNEXPECTED_FAILUR;
            }
            bool? haveFix = d.ShowDialog();
            // OK runs Next again with the edited data, and any other result marks scan setup as
            // not necessary and finishes; both go through a new task and EnsureDispatch instead of
            // running inline in this Refresh call.
            if (haveFix == true)
            {
                // if user updated the dialog data, send the install again
                new Task(() =>
                {
                    _svc.EnsureDispatch(() =>
                    {
                        Next();
                    });
                }).Start();
            } else
            {
                new Task(() =>
                {
                    _svc.EnsureDispatch(() =>
                    {
                        // SKIP makes a later Refresh go straight to completion.
                        setupResult = SetupResult.SKIP;
                        _svc.StateManager.InstallationItem.PushScanStatus = InstallationStatus.INSTALLATION_NOT_NECESSARY;
                        _svc.StateManager.GoToState(DradatiaState.InstallationComplete);
                    });
                }).Start();
            }
        }

        /// <summary>
        /// Lets the user pick the document root; the browser opens at the current root, and Cancel
        /// leaves the root unchanged.
        /// </summary>
        public void Browse()
        {
            FolderBrowserDialog d = new FolderBrowserDialog();
            // Desktop, the top of the folder tree, lets any folder be picked.
            d.RootFolder = Environment.SpecialFolder.Desktop;
            d.SelectedPath = ScanDocumentRoot;
            d.Description = "Select Share folder";
            if (d.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                ScanDocumentRoot = d.SelectedPath;
            }
        }

        /// <summary>
        /// Records a page view with ScreenNameId "13", then shows a one-button prompt about push
        /// scanning; OnLaunchDialog and OnDismissDialog bracket the modal call.
        /// </summary>
        public void ShowInfo()
        {
            Dictionary<string, string> telemetry = new Dictionary<string, string>();
            telemetry["ScreenNameId"] = "13";
            _svc.Telemetry.TrackEvent("Pageview", telemetry);
            MeldeBex.View.PromptDialog d = new MeldeBex.View.PromptDialog(
                new MeldeBex.View.PromptDialogData()
                {
                    IsTwoButton = false,
                    HeaderText = TextResources.TextResources.IDS_SETUP_PUSH_SCANNING,
                    BodyText = TextResources.TextResources.IDS_TO_SETUP_PUSH_SCANNING,
                    Button2Text = TextResources.TextResources.IDS_CLOSE,
                    IsDoNotShowAgain = false
                });
            d.Owner = System.Windows.Application.Current.MainWindow;
            _svc.OnLaunchDialog();
            d.ShowDialog();
            _svc.OnDismissDialog();
        }
        /// <summary>
        /// Edits the optional address-book fields and the document root in a separate dialog,
        /// recording a page view with ScreenNameId "15"; values are copied back only when the
        /// dialog returns OK, and of them only ScanDocumentRoot raises a change event.
        /// </summary>
        public void MoreInfo()
        {
            log.LogEvent("MoreInfo", false);

            MoreAddressBook dialog = new MoreAddressBook
            {
                Owner = System.Windows.Application.Current.MainWindow,
                Email = EmailAddress,
                FaxNumber = FaxNumber,
                Company = Company,
                Root = ScanDocumentRoot
            };

            Dictionary<string, string> telemetry = new Dictionary<string, string>();
            telemetry["ScreenNameId"] = "15";
            _svc.Telemetry.TrackEvent("Pageview", telemetry);

            bool? ok = dialog.ShowDialog();
            if (ok == true)
            {
                EmailAddress = dialog.Email;
                FaxNumber = dialog.FaxNumber;
                Company = dialog.Company;
                ScanDocumentRoot = dialog.Root;
            }
        }
    }
}
