/*
 * Every screen change goes through one private path: record the requested state, set the process
 * and flag properties that state implies, fetch or build its view model and view, optionally
 * refresh the model, show the view and notify listeners. Built pairs stay cached per state until
 * Reset or a resetInstance request. The command-line start mode adds a second path: once the blank
 * screen is shown, a worker thread finds the target printer, checks installed queues for driver
 * status and sends the next screen back to the UI thread. A five-second timer started on the
 * scanning screen clears the main window's discovery indicator.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.Extensions.DependencyInjection;
using MeldeBex.View;

namespace MeldeBex.ViewModel
{
    /// <summary>
    /// Drives the wizard: maps each DradatiaState to a cached view model and view pair, shows it in the
    /// content container and tells listeners after every change.
    /// </summary>
    public class StateManager : IStateManager
    {
        /// <summary>
        /// Used to resolve the logger and the registered view list, and passed on to the view
        /// models whose constructors take it.
        /// </summary>
        System.IServiceProvider serviceProvider;
        /// <summary>
        /// Resolved once in the constructor; every state request and the start mode are logged
        /// through it.
        /// </summary>
        ILogEvent log;

        IServices _svc;
        IContentContainer _contentContainer;

        /// <summary>
        /// The state whose pair was last made current; it is assigned before that pair's Refresh
        /// runs, so a Refresh already sees its own state as current.
        /// </summary>
        private DradatiaState _state = DradatiaState.Eula;
        /// <summary>
        /// Set first in every request, so GetRequestedState reports the target while the request is
        /// still being processed.
        /// </summary>
        private DradatiaState _requestedState = DradatiaState.Eula;

        /// <summary>
        /// One view model and view pair per state; Add is used on it, so an entry must be removed
        /// before a state's pair is rebuilt.
        /// </summary>
        private Dictionary<DradatiaState, Tuple<IViewModel, IView>> _viewModelMappings = new Dictionary<DradatiaState, Tuple<IViewModel, IView>>();

        /// <summary>
        /// Notified in registration order after each request; RegisterStateChangedListener keeps it
        /// free of duplicates and nothing removes entries.
        /// </summary>
        private List<IStateChangedListener> _stateChangedListeners = new List<IStateChangedListener>();

        /// <summary>
        /// Kept so the worker-thread lookup can return to the caller's chosen state after the
        /// "already installed" prompt.
        /// </summary>
        private DradatiaState targetReturnState;

        public StateManager(System.IServiceProvider sp, IServices viewModelServices, IContentContainer contentContainer)
        {
            serviceProvider = sp;
            log = sp.GetService(typeof(ILogEvent)) as ILogEvent;

            _svc = viewModelServices;
            _contentContainer = contentContainer;

            // A DispatcherTimer created without a dispatcher argument binds to the constructing
            // thread's dispatcher, so Tick runs on that thread.
            spinnerTimer = new System.Windows.Threading.DispatcherTimer();
            spinnerTimer.Interval = System.TimeSpan.FromSeconds(5); //timeout 5 seconds
            // The handler stops the timer, so each Start yields at most one tick, five seconds
            // later, that turns the main window's discovery indicator off.
            spinnerTimer.Tick += (s, a) =>
            {
                if (contentContainer is MainWindow w)
                    w.UpdateDiscoveryState(false);
                spinnerTimer.Stop();
            };
        }

        public void Initialize()
        {
            // Eula with a refresh; the Eula case also sets the Setting process and clears
            // IsUpdating and IsTargeted.
            GoToState(DradatiaState.Eula, true);
        }

        /// <summary>
        /// Only the cache is replaced: the view already on screen, _state and the listeners stay as
        /// they are, and each state's pair is rebuilt on its next request.
        /// </summary>
        public void Reset()
        {
            _viewModelMappings = new Dictionary<DradatiaState, Tuple<IViewModel, IView>>();
        }

        public DradatiaState GetCurrentState()
        {
            return _state;
        }

        public DradatiaState GetRequestedState()
        {
            return _requestedState;
        }

        public bool IsUpdating { get; set; }

        public bool IsTargeted { get; set; }

        public DradatiaProcess CurrentProcess { get; set; }

        /// <summary>
        /// resetState decides whether the view model's Refresh runs; resetInstance throws away the
        /// cached pair and builds a new one.
        /// </summary>
        public void GoToState(DradatiaState state, bool resetState = true, bool resetInstance = false)
        {
            ProcessStateChangeRequest(state, resetState, resetInstance);
        }

        public IInstallationItem InstallationItem { get; set; }

        /// <summary>
        /// In NORMAL mode this goes straight to returnState. Any other mode shows the blank status
        /// screen at once and resolves the target printer on a worker thread.
        /// </summary>
        public void DetermineStartModeByCmdLineArgs(DradatiaState returnState)
        {
            log.LogEvent($"Mode argument specified: -mode={_svc.CmdArgs.Mode} -target={_svc.CmdArgs.TargetDeviceIP}");
            targetReturnState = returnState;
            // NORMAL mode skips the printer lookup and makes a plain transition.
            if (_svc.CmdArgs.Mode == DRADATIAMode.NORMAL)
            {
                GoToState(returnState);
                return;
            }

            // The blank status screen sets IsTargeted, which the lookup reads when it ends.
            GoToState(DradatiaState.BlankStatus);
            // The lookup runs on a pool thread, so every screen change it makes is sent back
            // through EnsureDispatch, and its prompts go through Dispatcher.Invoke.
            Task.Run(() => GetTargetedDevice());
        }

        /// <summary>
        /// Runs in three phases: retry the lookup until a target exists or the user leaves, scan
        /// installed queues that match the target for driver status, then choose the next screen
        /// from the counts, the mode and IsTargeted.
        /// </summary>
        private void GetTargetedDevice()
        {
            var printers = _svc.Printers;

            // The lookup searches for the command-line target address.
            printers.ManualSearchString = _svc.CmdArgs.TargetDeviceIP;
            // When no device is found, data holds the prompt content shown to the user.
            var target = printers.GetTargetedDeviceForConnectToMe(out var data);
            while (target == null)
            {
                var unavailable = (data as MeldeBex.View.PromptDialogData);
                var dontContinue = true;
                // Invoke blocks this worker until the modal dialog closes, so dontContinue holds
                // the user's answer before the branch below reads it.
                _svc.Dispatcher.Invoke(new Action(() =>
                {
                    var promptWindow = new MeldeBex.View.PromptDialog(unavailable);
                    _svc.OnLaunchDialog();

                    // ShowDialog returns bool?; its value picks the branch: true either retries or
                    // falls back to model selection, false tests for an unsupported printer, exits
                    // or retries.
                    dontContinue = promptWindow.ShowDialog().Value;
                    _svc.OnDismissDialog();
                }));
                DeviceSelectionVM.IsFirstTime = false;
                if (dontContinue)
                {
                    // On arm64 a true answer repeats the lookup without limit, showing the prompt
                    // again each time it still fails.
                    if (App.isArm64.Value)
                    {
                        // NGP Printer is unavailable, continue until mode canceled
                        target = printers.GetTargetedDeviceForConnectToMe(out data);
                        continue;
                    }

                    // Discovery is reset before the model selection screen, which is shown without
                    // a Refresh.
                    _svc.Discovery.Reset();

                    _svc.EnsureDispatch(new Action(() =>
                    {
                        GoToState(DradatiaState.ModelSelection, false);
                    }));
                    return;
                }
                else
                {
                    // An unsupported printer drops the command-line mode back to NORMAL, so later
                    // screens act as an ordinary scan.
                    if (unavailable.HeaderText == TextResources.TextResources.IDS_UNSUPPORTED_PRINTER)
                    {
                        _svc.CmdArgs.Mode = DRADATIAMode.NORMAL;
                        _svc.Discovery.Reset();
                        _svc.EnsureDispatch(new Action(() =>
                        {
                            // Shown without a Refresh; the scanning case still clears IsTargeted
                            // and restarts the spinner timer.
                            GoToState(DradatiaState.DeviceSelectionScanning, false);
                        }));
                        return;
                    }

                    if (App.isArm64.Value)
                    {
                        // On arm64 a false answer ends the process with exit code 0; on other
                        // platforms the lookup is simply retried.
                        Environment.Exit(0);
                    }
                    target = printers.GetTargetedDeviceForConnectToMe(out data);
                    continue;
                }
            }

            int updateCount = 0;
            int queuesInstalledNeedingUpdate = 0;
            var canonical = _svc.Network.Canonical(target.IpAddress);
            // A queue counts as the target when both addresses pass through Canonical and are
            // equal, or when both model name and serial number match.
            Func<IQueueInfo, bool> isTargetQueue = queueInfo => _svc.Network.Canonical(queueInfo.PrinterItem.IpAddress) == canonical || ((target.ModelName == queueInfo.PrinterItem.ModelName && target.SerialNumber == queueInfo.PrinterItem.SerialNumber));
            // The scan repeats while queue discovery is still running, so queues found late are
            // checked too; both counters are reset on each pass, so only the last pass decides the
            // outcome.
            do
            {
                //Update driver and/or queues if user does not already have installed
                updateCount = 0;
                queuesInstalledNeedingUpdate = 0;
                var currentlyInstalledQueues = _svc.Queue.GetCurrentlyInstalledPrintQueues();
                foreach (IQueueInfo queueInfo in currentlyInstalledQueues)
                {
                    if (isTargetQueue(queueInfo))
                    {
                        var updateStatus = _svc.Installation.IsDriverUpToDate(queueInfo.PrinterItem, queueInfo);
                        if (updateStatus != UpToDateStatus.UPTODATE)
                        {
                            DeviceSelectionVM.IsFirstTime = false;

                            // An out-of-date V4 queue whose desktop component is not installed is
                            // raised to Outdated, which sends the user to the driver update
                            // screen; any other OUTOFDATE queue only adds to updateCount. Example:
                            // two matching OUTOFDATE non-V4 queues give updateCount 2 and no early
                            // exit.
                            if (updateStatus == UpToDateStatus.OUTOFDATE)
                            {
                                var platformVersion = _svc.Installation.GetPlatformVersionFromDriverName(queueInfo.DriverName);
                                if (platformVersion == PlatformVersion.V4)
                                {
                                    var desk = _svc.Status.GetComponentStatus(_svc.Manifest.GetDesktopVersion());
                                    if (desk != ComponentStatus.INSTALLED)
                                        updateStatus = UpToDateStatus.Outdated;
                                    else
                                        updateCount++;
                                }
                                else
                                    updateCount++;
                            }

                            // The first Outdated queue ends the method: its printer and the
                            // same-named queue become the selection and DriverUpdate is shown
                            // without a Refresh.
                            if (updateStatus == UpToDateStatus.Outdated)
                            { 
                                queuesInstalledNeedingUpdate++;

                                // FirstOrDefault gives null when no queue of that name is listed
                                // on the printer item, and that null is passed on as is.
                                var q = queueInfo.PrinterItem.AllQueues.Where(i => i.Name == queueInfo.QueueName).FirstOrDefault();
                                printers.AddSelectedPrinter(queueInfo.PrinterItem, q);
                                _svc.EnsureDispatch(new Action(() =>
                                {
                                    GoToState(DradatiaState.DriverUpdate, false);
                                }));
                                return;
                            }
                        }
                    }
                }
            } while (_svc.Queue.QueueDiscoveryInProgress);

            //User already has queue installed.

            if (updateCount > 0)    
            {
                // An admin run without auto-accept shows a one-button notice; a false dialog
                // result clears IsTargeted, and the screen then returns to the state saved in
                // DetermineStartModeByCmdLineArgs.
                if (App.IsAppRunningAsAdmin && _svc.CmdArgs.AutoAccept == false)
                {
                    _svc.EnsureDispatch(new Action(() =>
                    {
                        var promptWindow = new MeldeBex.View.PromptDialog(new View.PromptDialogData()
                        {
                            IsTwoButton = false,
                            HeaderText = TextResources.TextResources.IDS_PRINTER_ALREADY_INSTALLED,
                            BodyText = TextResources.TextResources.IDS_THIS_PRINTER_ALREADY_INSTALLED,
                            Button2Text = TextResources.TextResources.IDS_CONTINUE,
                            IsDoNotShowAgain = false,
                        });
                        _svc.OnLaunchDialog();

                        if (promptWindow.ShowDialog().Value == false)
                        {
                            _svc.StateManager.IsTargeted = false;
                        }
                        _svc.OnDismissDialog();
                        GoToState(targetReturnState);
                    }));
                    return;
                }

                //Update driver and/or queues if user does not already have installed
                var targetQueueInfo= _svc.Queue.GetCurrentlyInstalledPrintQueues().Where(isTargetQueue).FirstOrDefault();
                var q = targetQueueInfo.PrinterItem.AllQueues.Where(i => i.Name == targetQueueInfo.QueueName).FirstOrDefault();
                printers.AddSelectedPrinter(targetQueueInfo.PrinterItem, q);
                _svc.EnsureDispatch(new Action(() =>
                {
                    GoToState(DradatiaState.AlreadyInstalled, resetState: true);
                }));

                return;

            }

            // No matching queue needed action, so the found device itself is selected with no
            // queue.
            printers.AddSelectedPrinter(target, null);

            target.OnAdvancedWorkflow();


            // Quick setup relaunches elevated when not running as admin and no recommended driver
            // was found; otherwise it prepares the installation item for the selected printer and
            // goes to the quick install status screen.
            if (_svc.CmdArgs.Mode == DRADATIAMode.QuickSetup)
            {
                if (!_svc.Env.IsAppRunningAsAdmin && !_svc.Printers.GetSelectedPrinter().RecommendedDriverFound)
                {
                    App.RunAsAdmin(null);
                    return;
                }
                else
                {
                    DeviceSelectionVM.IsFirstTime = false;
                    var selectedPrinter = _svc.Printers.GetSelectedPrinter();

                    ViewUtility.Svcs.StateManager.InstallationItem = ViewUtility.Svcs.Installation.InitializeInstallationItem(selectedPrinter);

                    _svc.EnsureDispatch(new Action(() =>
                    {
                        GoToState(DradatiaState.QuickInstallStatus);
                    }));
                    return;
                }
            }

            // IsTargeted was set when the blank screen was entered; if nothing has cleared it
            // since, the targeted flow moves on. If it is false here, the method ends without
            // changing the screen.
            if (IsTargeted == true)
            {
                DeviceSelectionVM.IsFirstTime = false;
                _svc.EnsureDispatch(new Action(() =>
                {
                    if (queuesInstalledNeedingUpdate > 0)
                    {
                        GoToState(DradatiaState.DriverUpdate);
                        return;
                    }

                    GoToState(DradatiaState.AlreadyInstalled);
                }));
            }
        }

        public IViewModel GetCurrentViewModel()
        {
            // Goes through the cache, so when the current state has no cached pair, one is built
            // and cached.
            return GetViewModelMapping(GetCurrentState()).Item1;
        }

        System.Windows.Threading.DispatcherTimer spinnerTimer;
        /// <summary>
        /// The steps run in a fixed order: flags, discovery-state update, pair lookup, _state
        /// assignment, optional Refresh, content swap, then listener notification.
        /// </summary>
        private void ProcessStateChangeRequest(DradatiaState state, bool resetState, bool resetInstance = false)
        {
            _requestedState = state;

            log.LogEvent($"From state {_state} -> {_requestedState} reset={resetState}");

            // States with no case here leave CurrentProcess, IsUpdating and IsTargeted as they
            // were.
            switch (state)
            {
                case DradatiaState.Eula:
                    CurrentProcess = DradatiaProcess.Setting;
                    IsUpdating = false;
                    IsTargeted = false;
                    break;
                case DradatiaState.BlankStatus:
                    CurrentProcess = DradatiaProcess.Searching;
                    IsTargeted = true;
                    break;
                case DradatiaState.ReadyToInstallInitial:
                    IsUpdating = false;
                    break;
                case DradatiaState.ReadyToInstallUpdate:
                    IsUpdating = false;
                    break;
                case DradatiaState.ReadyToUpdate:
                    CurrentProcess = DradatiaProcess.ReadyToInstall;
                    IsUpdating = true;
                    break;
                case DradatiaState.ReadyToInstall:
                    CurrentProcess = DradatiaProcess.QuickSetupInstalling;
                    IsUpdating = true;
                    break;
                case DradatiaState.ModelSelection:
                    CurrentProcess = DradatiaProcess.Select;
                    IsTargeted = false;
                    break;
                case DradatiaState.DeviceSelectionScanning:
                    // Each entry into scanning clears the timeout flag and restarts the
                    // five-second spinner timer.
                    if (this._contentContainer is MainWindow w)
                        w.TimedOutWhileWaitingForDiscoveryToComplete=false;
                    spinnerTimer.Start();
                    CurrentProcess = DradatiaProcess.Setting;
                    IsTargeted = false;
                    break;
                case DradatiaState.PrinterNotFound:
                    // Leaving for "not found" stops the spinner timer before its tick and cancels
                    // the running discovery.
                    spinnerTimer.Stop();
                    _svc.Discovery.Cancel();
                    break;
                case DradatiaState.ManualSearchStatus:
                    IsTargeted = false;
                    CurrentProcess = DradatiaProcess.Complete;
                    break;
                case DradatiaState.ManualInstall:
                    CurrentProcess = DradatiaProcess.ReadyToInstall;
                    break;
                case DradatiaState.StatusInstall:
                    CurrentProcess = DradatiaProcess.QuickSetupInstalling;
                    break;
                case DradatiaState.UpdateQueues:
                    CurrentProcess = DradatiaProcess.QuickSetupInstalling;
                    IsUpdating = true;
                    break;
                default:
                    break;
            }
            _svc.GetContentContainer().UpdateDiscoveryState();
            // Must be computed before the lookup, since building a pair adds the state to the
            // cache and ContainsKey would then always be true.
            bool cached = !resetInstance && _viewModelMappings.ContainsKey(state);
            var newStateMapping = GetViewModelMapping(state, resetInstance);
            // Several states share one view, so a cached pair puts its own view model back.
            if (cached)
                newStateMapping.Item2.SetViewModel(newStateMapping.Item1);

            // Set before Refresh so the refreshed view model sees its own state as current.
            // Example: if A's Refresh calls GoToState(B), B's screen is shown and _state becomes
            // B; back in A's request the check below fails, A's view is not shown, and listeners
            // hear B twice.
            _state = state;
            

            // The mapping is null for BrowseIP and unsupported states; the screen then stays as it
            // was, although _state has changed and listeners are still notified.
            if (newStateMapping != null)
            {
                if (resetState)
                    newStateMapping.Item1.Refresh();
                // A Refresh that asked for another state has already shown that state's screen.
                if (_state == state)
                    _contentContainer.SetContent(newStateMapping.Item2);
            }

            NotifyListeners();
        }

        private IView GetView(string typeName)
        {
            // First throws InvalidOperationException when no registered view has the tag.
            return serviceProvider.GetService<List<IView>>()
                .Where(s => s.TypeTag == typeName).First();
        }

        /// <summary>
        /// Given a state, return the view model and view for that state
        /// </summary>
        private Tuple<IViewModel, IView> GetViewModelMapping(DradatiaState state, bool resetInstance = false)
        {
            Tuple<IViewModel, IView> result = null;

            // Without reset a cached pair is returned at once, so the side effects inside each
            // construction case run only when the pair is built.
            if (!resetInstance)
            {
                if (_viewModelMappings.TryGetValue(state, out result))
                {
                    return result;
                }
            }
            else
            {
                // remove any cached instance, we will need a fresh instance
                if (_viewModelMappings.TryGetValue(state, out result))
                {
                    // The old entry must go, or the Add in the case below would throw on the
                    // duplicate key.
                    _viewModelMappings.Remove(state);
                }
            }

            switch (state)
            {
                case DradatiaState.Eula:
                    {
                        var vm = new EulaVM(_svc);
                        var view = GetView("EulaUserControl");
                        view.SetViewModel(vm);
                        result = new Tuple<IViewModel, IView>(vm, view);
                        _viewModelMappings.Add(state, result);
                        break;
                    }

                case DradatiaState.ModelSelection:
                    {
                        // resetInstance is passed to this constructor and to the device selection
                        // one, so those view models also know they are a fresh instance.
                        var vm = new ModelSelectionVM(_svc, resetInstance);
                        var view = GetView("ModelSelectionUserControl");
                        view.SetViewModel(vm);
                        result = new Tuple<IViewModel, IView>(vm, view);
                        _viewModelMappings.Add(state, result);
                        break;
                    }

                case DradatiaState.DeviceSelectionScanning:
                    {
                        var vm = new DeviceSelectionVM(_svc, resetInstance);
                        var view = GetView("DeviceSelectionUserControl");
                        view.SetViewModel(vm);
                        result = new Tuple<IViewModel, IView>(vm, view);
                        _viewModelMappings.Add(state, result);
                        break;
                    }

                case DradatiaState.InstallationComplete:
                    {
                        // Building this pair drops any mode other than QuickSetup to NORMAL; a
                        // cached pair skips this step.
                        if (_svc.CmdArgs.Mode != DRADATIAMode.QuickSetup)
                        {
                            // maintain selected mode
                            _svc.CmdArgs.Mode = DRADATIAMode.NORMAL;
                        }

                        var vm = new InstallationCompleteVM(_svc);
                        var view = GetView("InstallationCompleteUserControl");
                        view.SetViewModel(vm);
                        result = new Tuple<IViewModel, IView>(vm, view);
                        _viewModelMappings.Add(state, result);
                        break;
                    }

                case DradatiaState.StatusInstall:
                    {
                        // StatusInstall and QuickInstallStatus build the same view model type, but
                        // each state caches its own instance.
                        var vm = new QuickInstallStatusVM(serviceProvider, _svc);
                        var view = GetView("StatusUserControl");
                        view.SetViewModel(vm);
                        result = new Tuple<IViewModel, IView>(vm, view);
                        _viewModelMappings.Add(state, result);
                        break;
                    }

                case DradatiaState.UpdateQueues:
                    {
                        var vm = new UpdateQueuesStatusVM(serviceProvider, _svc);
                        var view = GetView("StatusUserControl");
                        view.SetViewModel(vm);
                        result = new Tuple<IViewModel, IView>(vm, view);
                        _viewModelMappings.Add(state, result);
                        break;
                    }

                case DradatiaState.InstallScanStatus:
                    {
                        var vm = new InstallScanStatusVM(serviceProvider, _svc);
                        var view = GetView("StatusUserControl");
                        view.SetViewModel(vm);
                        result = new Tuple<IViewModel, IView>(vm, view);
                        _viewModelMappings.Add(state, result);
                        break;
                    }

                case DradatiaState.CustomSetupStatus:
                    {
                        var vm = new CustomSetupStatusVM(serviceProvider, _svc);
                        var view = GetView("StatusUserControl");
                        view.SetViewModel(vm);
                        result = new Tuple<IViewModel, IView>(vm, view);
                        _viewModelMappings.Add(state, result);
                        break;
                    }

                case DradatiaState.ManualInstall:
                    {
                        var vm = new CustomInstallStatusVM(serviceProvider, _svc);
                        var view = GetView("StatusUserControl");
                        view.SetViewModel(vm);
                        result = new Tuple<IViewModel, IView>(vm, view);
                        _viewModelMappings.Add(state, result);
                        break;
                    }

                case DradatiaState.ManualSearchStatus:
                    {
                        var vm = new ManualSearchStatusVM(serviceProvider, _svc);
                        var view = GetView("StatusUserControl");
                        view.SetViewModel(vm);
                        result = new Tuple<IViewModel, IView>(vm, view);
                        _viewModelMappings.Add(state, result);
                        break;
                    }

                case DradatiaState.SetupSmbScan:
                    {
                        // No view model is built here: the one for the state being left is reused,
                        // since _state has not changed yet. When that screen's model is not a
                        // SetupSmbScanVM, the cast gives null.
                        var vm = _svc.StateManager.GetCurrentViewModel() as SetupSmbScanVM;
                        var view = GetView("StatusUserControl");
                        view.SetViewModel(vm);
                        result = new Tuple<IViewModel, IView>(vm, view);
                        _viewModelMappings.Add(state, result);
                        break;
                    }


                case DradatiaState.BlankStatus:
                    {
                        var vm = new BlankVM(_svc, false);
                        var view = GetView("BlankUserControl");
                        view.SetViewModel(vm);
                        result = new Tuple<IViewModel, IView>(vm, view);
                        _viewModelMappings.Add(state, result);
                        break;
                    }

                case DradatiaState.AlreadyInstalled:
                case DradatiaState.DriverUpdate:
                    {
                        // Only two states reach this case, so NONE is always replaced:
                        // AlreadyInstalled maps to INSTALL and DriverUpdate to UPDATE.
                        var updateType = UpdateType.NONE;
                        if (state == DradatiaState.AlreadyInstalled)
                        {
                            updateType = UpdateType.INSTALL;
                        }
                        else
                        {
                            updateType = UpdateType.UPDATE;
                        }

                        var vm = new BeforeReadyVM (_svc, updateType);
                        var view = GetView("BeforeReadyUserControl");
                        view.SetViewModel(vm);
                        result = new Tuple<IViewModel, IView>(vm, view);
                        _viewModelMappings.Add(state, result);
                        break;
                    }

                case DradatiaState.ReadyToInstallInitial:
                case DradatiaState.ReadyToInstallUpdate:
                case DradatiaState.ReadyToInstall:
                    {
                        // Each of the three ready states gets its own ReadyToInstallVM instance
                        // and cache entry.
                        var vm = new ReadyToInstallVM(serviceProvider, _svc);
                        var view = GetView("ReadyToInstallUserControl");
                        view.SetViewModel(vm);
                        result = new Tuple<IViewModel, IView>(vm, view);
                        _viewModelMappings.Add(state, result);
                        break;
                    }

                case DradatiaState.PrinterNotFound:
                    {
                        var vm = new PrinterNotFoundVM(_svc);
                        var view = GetView("PrinterNotFoundUserControl");
                        view.SetViewModel(vm);
                        result = new Tuple<IViewModel, IView>(vm, view);
                        _viewModelMappings.Add(state, result);
                        break;
                    }

                case DradatiaState.FailState:
                    {
                        var vm = new FailStateVM(_svc);
                        var view = GetView("FailStateUserControl");
                        // Like the completion screen, building the failure pair resets any mode
                        // except QuickSetup to NORMAL.
                        if (_svc.CmdArgs.Mode != DRADATIAMode.QuickSetup)
                        {
                            // maintain selected mode
                            _svc.CmdArgs.Mode = DRADATIAMode.NORMAL;
                        }
                        view.SetViewModel(vm);
                        result = new Tuple<IViewModel, IView>(vm, view);
                        _viewModelMappings.Add(state, result);
                        break;
                    }

                case DradatiaState.QuickInstallStatus:
                    {
                        var vm = new QuickInstallStatusVM(serviceProvider, _svc);
                        var view = GetView("StatusUserControl");
                        view.SetViewModel(vm);
                        result = new Tuple<IViewModel, IView>(vm, view);
                        _viewModelMappings.Add(state, result);
                        break;
                    }

                case DradatiaState.TargetedStatus:
                    {
                       var vm = new TargetedSetupStatusVM(serviceProvider, _svc);
                        var view = GetView("StatusUserControl");
                        view.SetViewModel(vm);
                        result = new Tuple<IViewModel, IView>(vm, view);
                        _viewModelMappings.Add(state, result);
                        break;
                    }

                case DradatiaState.SetupSmbScanPath:
                    {
                        var vm = new SetupSmbScanVM(serviceProvider, _svc);
                        var view = GetView("SetupSmbScan"); 
                        view.SetViewModel(vm);
                        result = new Tuple<IViewModel, IView>(vm, view);
                        _viewModelMappings.Add(state, result);
                        break;
                    }

                case DradatiaState.NGPSideloadWaitForUSB:
                    {
                        // Both sideload states build separate SideloadVM instances for the same
                        // view tag.
                        var vm = new SideloadVM(serviceProvider, _svc);
                        var view = GetView("SideloadView");
                        view.SetViewModel(vm);
                        result = new Tuple<IViewModel, IView>(vm, view);
                        _viewModelMappings.Add(state, result);
                        break;
                    }

                case DradatiaState.NGPSideloadScanUSB:
                    {
                        var vm = new SideloadVM(serviceProvider, _svc);
                        var view = GetView("SideloadView");
                        view.SetViewModel(vm);
                        result = new Tuple<IViewModel, IView>(vm, view);
                        _viewModelMappings.Add(state, result);
                        break;
                    }

                case DradatiaState.NGPInstallSolution:
                    {
                        var vm = new InstallStoreAppVM(serviceProvider, _svc);
                        var view = GetView("WaitingForStoreApp");
                        view.SetViewModel(vm);
                        result = new Tuple<IViewModel, IView>(vm, view);
                        _viewModelMappings.Add(state, result);
                        break;
                    }

                case DradatiaState.DriverSelection:
                case DradatiaState.DriverSelectionPdl:
                case DradatiaState.DriverSelectionScan:
                    {
                        DriverAttributeSelectorBaseVM vm;
                        // The state picks which selector subclass drives the one shared wizard
                        // view.
                        if (state == DradatiaState.DriverSelection)
                            vm = new TypeSelectorVM(_svc);
                        else if (state == DradatiaState.DriverSelectionPdl)
                            vm = new PdlSelectorVM(_svc);
                        else
                            vm = new ScanSelectorVM(_svc);
                        var view = GetView("DriverSelectionWizardUserControl");
                        view.SetViewModel(vm);
                        result = new Tuple<IViewModel, IView>(vm, view);
                        _viewModelMappings.Add(state, result);
                        break;
                    }

                case DradatiaState.BrowseIP:
                    // BrowseIP returns null and caches nothing, so each request for it is a state
                    // change with no new screen.
                    break;

                default:
                    // Nothing is cached for unsupported states, so the message box appears on
                    // every request and null is returned.
                    System.Windows.MessageBox.Show("State " + state.ToString() + " is not yet supported.", "Unimplemented Code");
                    break;
            }

            return result;
        }

        private void NotifyListeners()
        {
            foreach (IStateChangedListener listener in _stateChangedListeners)
            {
                // Listeners get _state, which after a nested request from Refresh is the nested
                // state, not this request's.
                listener.OnStateChanged(_state);
            }
        }

        public void RegisterStateChangedListener(IStateChangedListener listener)
        {
            // Contains filters duplicates, so registering one listener twice still gives one
            // notification per change.
            if (!_stateChangedListeners.Contains(listener))
            {
                _stateChangedListeners.Add(listener);
            }
        }

    }
}
