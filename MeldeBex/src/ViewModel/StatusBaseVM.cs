/*
 * Abstract base view model for device status screens. It exposes device, status and
 * image-visibility values for binding and raises PropertyChanged through OnPropertyChanged when
 * they change. The constructor stores the service provider, resolves a logger from it, keeps the
 * services object and then calls the abstract Initialize. A shared DispatcherTimer lets derived
 * classes run tick handlers on the UI thread through the Hook, Unhook, Start and Stop helpers.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Threading;
using System.Runtime.CompilerServices;

namespace MeldeBex.ViewModel
{
  abstract public class StatusBaseVM : IViewModel, INotifyPropertyChanged
  {
    #region PUBLIC VARIABLES
    public String StatusDisplayString
    {
      get { return _statusDisplayString; }

      set
      {
        // Only a real change is logged and notified, so setting the same text twice writes one log
        // entry.
        if (_statusDisplayString != value)
        {
          _statusDisplayString = value;
          log.LogEvent("Status change:" + _statusDisplayString, false);
          OnPropertyChanged(nameof(StatusDisplayString));
        }
      }
    }
    /// <summary>
    /// Auto-property with no change notification, so bound views do not refresh when SetDevice
    /// assigns it.
    /// </summary>
    public String IpAddress { get; set; }

    public String DeviceTypeString
    {
      get { return _deviceTypeString; }

      set
      {
        if (_deviceTypeString != value)
        {
          _deviceTypeString = value;
          OnPropertyChanged(nameof(DeviceTypeString));
        }
      }
    }

    public String DeviceName
    {
      get { return _deviceName; }

      set
      {
        if (_deviceName != value)
        {
          _deviceName = value;
          OnPropertyChanged(nameof(DeviceName));
        }
      }
    }
    public IPrinterItem SelectedItem
    {
      get { return _selectedItem; }

      set
      {
        if (_selectedItem != value)
        {
          _selectedItem = value;
          OnPropertyChanged(nameof(SelectedItem));
        }
      }
    }

    public Visibility DefaultImageVisibility
    {
      get { return _defaultImageVisibility; }

      set
      {
        // Unlike the string setters, this raises PropertyChanged on every assignment, even when
        // the value is unchanged.
        _defaultImageVisibility = value;
        OnPropertyChanged(nameof(DefaultImageVisibility));
      }
    }

    public Visibility DeviceImageVisibility
    {
      get { return _deviceImageVisibility; }

      set
      {
        _deviceImageVisibility = value;
        OnPropertyChanged(nameof(DeviceImageVisibility));
      }
    }


    public String LargeImageName
    {
      get { 
        // Read from the services' selected printer, not from SelectedItem, and null when no
        // printer is selected.
        return _svc.Printers.GetSelectedPrinter()?.LargeImageName; 
      }
    }
    #endregion


    #region CONSTRUCTORS
    public StatusBaseVM(IServiceProvider sp, IServices viewModelServices)
    {
      serviceProvider = sp;
      log= sp.GetService(typeof(ILogEvent)) as ILogEvent;
      _svc = viewModelServices;
      // Initialize runs before the derived constructor body, so it can use _svc, log and
      // serviceProvider but not fields the derived constructor assigns.
      Initialize();
    }
    abstract protected void Initialize();
    #endregion


    #region PROTECTED VARIABLES
    protected IPrinterItem _selectedItem = null;
    protected Visibility _deviceImageVisibility = Visibility.Visible;
    protected IServices _svc = null;
    protected IServiceProvider serviceProvider = null;
    protected ILogEvent log = null;

    protected String  _statusDisplayString = "";
    protected String  _deviceTypeString = "";
    protected String  _deviceName = "";
    protected Visibility _defaultImageVisibility = Visibility.Collapsed;


    protected enum StatusState  {STATUS_INITIALIZING, STATUS_CONFIGURING, STATUS_DOWNLOADING_DESKTOP, STATUS_INSTALLING_DESKTOP, STATUS_DOWNLOADING, STATUS_INSTALLING_PRINT_DRIVER, STATUS_INSTALLING_SCAN_DRIVER, STATUS_SETTING_UP_SCAN_TO, STATUS_INSTALLING_STORE_APP, STATUS_SEARCHING};
    protected StatusState _currentStatusState = StatusState.STATUS_INITIALIZING;

    
    protected DispatcherTimer _dispatcherTimer = new DispatcherTimer();
    protected bool _isTaskComplete = false;
    protected bool _isTimerComplete = false;
    /// <summary>
    /// Arguments are days, hours, minutes, seconds and milliseconds, giving 1.5 seconds.
    /// </summary>
    static protected TimeSpan MIN_TIME = new TimeSpan(0,0,0,1,500);

    protected void StartTimer([CallerMemberName] string caller = null, [CallerFilePath] string sourceFilePath = "")
    {
      // _isTimerComplete is false while the timer runs and true after StopTimer.
      _isTimerComplete = false;
      _dispatcherTimer.Start();
    }
    protected void StopTimer([CallerMemberName] string caller = null, [CallerFilePath] string sourceFilePath = "")
    {
      _isTimerComplete = true;
      _dispatcherTimer.Stop();
    }

    EventHandler lastHook;
    protected void HookTimer(EventHandler  handler, TimeSpan interval = default(TimeSpan), [CallerMemberName] string caller = null, [CallerFilePath] string sourceFilePath = "")
    {
      // A zero interval equals default(TimeSpan), so it also falls back to MIN_TIME.
      if (interval == default(TimeSpan))
        interval = MIN_TIME;
      _dispatcherTimer.Interval= interval;

      // Only the most recent handler is remembered: calling again with it adds nothing, while a
      // different handler is added alongside earlier ones rather than replacing them.
      if (handler != lastHook) // Prevents adding the tick event repeadity without removeing it..
      {
        _dispatcherTimer.Tick += new EventHandler(handler);
        lastHook = handler;
      }
    }

    protected void UnhookTimer(EventHandler handler, [CallerMemberName] string caller = null, [CallerFilePath] string sourceFilePath = "")
    {
      // Removal with a new wrapper works because delegates compare equal by target and method;
      // clearing lastHook lets the same handler be hooked again.
      _dispatcherTimer.Tick -= new EventHandler(handler);
      lastHook = null;
    }
    #endregion



    #region PUBLIC FUNCTIONS
    public event PropertyChangedEventHandler PropertyChanged;
    protected virtual void OnPropertyChanged(string propertyName)
    {
      // Copying to a local keeps the check and the call on the same subscriber list.
      PropertyChangedEventHandler handler = PropertyChanged;
      if (handler != null)
      {
        PropertyChangedEventArgs e = new PropertyChangedEventArgs(propertyName);
        handler(this, e);
      }
    }
    public void SetDevice(IPrinterItem device)
    {
      // A null device sets the name, model and address all to null.
      DeviceName = device?.DisplayName;
      DeviceTypeString = device?.ModelName;
      IpAddress = device?.IpAddress;
    }
    /// <summary>
    /// Empty hook for derived classes to override.
    /// </summary>
    public virtual void OnClose()
    {

    }

    public virtual void Refresh()
    {

    }
    #endregion
  }
}
