using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using MeldeBex.Model;
using MeldeBex.View;

namespace MeldeBex.ViewModel
{
    /// <summary>
    /// The printer list the device screen shows: discovered, installed-queue and offline printers,
    /// one per address, with the selected printer. Changes run on the UI thread through
    /// EnsureDispatch because the list is bound to the screen.
    /// </summary>
    public class PrintersManager : IPrintersManager
    {
        private readonly IServiceProvider _sp;
        private readonly IServices _svc;
        private readonly ObservableCollection<IPrinterItem> _printers = new ObservableCollection<IPrinterItem>();
        private IPrinterItem _selected;
        private readonly List<IPrinterItemsChangedListener> _itemsListeners = new List<IPrinterItemsChangedListener>();
        private readonly List<IPrinterSelectionChangedListener> _selectionListeners = new List<IPrinterSelectionChangedListener>();

        public PrintersManager(IServiceProvider sp, IServices svc)
        {
            _sp = sp;
            _svc = svc;
        }

        public string ManualSearchDeviceType { get; set; }
        public string ManualSearchString { get; set; }

        /// <summary>
        /// The prompt shown when a searched address gives no usable printer: an unsupported model
        /// (one button, Continue) or no printer at all (More options = true, Retry = false).
        /// </summary>
        public static PromptDialogData GetBadPrinterError(bool unsupported, string deviceType)
        {
            if (unsupported)
            {
                return new PromptDialogData
                {
                    IsTwoButton = false,
                    HeaderText = TextResources.TextResources.IDS_UNSUPPORTED_PRINTER,
                    BodyText = deviceType ?? "",
                    Button2Text = TextResources.TextResources.IDS_CONTINUE,
                };
            }
            return new PromptDialogData
            {
                IsTwoButton = true,
                HeaderText = TextResources.TextResources.IDS_ERROR,
                BodyText = TextResources.TextResources.IDS_PRINTER_NOT_FOUND,
                Button1Text = TextResources.TextResources.IDS_MORE_OPTIONS,
                Button2Text = TextResources.TextResources.IDS_RETRY,
            };
        }

        public void AddOfflinePrinter(IPrinterModel model)
        {
            var item = new PrinterItem(_sp, _svc, DiscoveryTypes.DT_Walkup, "", "", model.SysObjectIds?.FirstOrDefault() ?? "")
            {
                DisplayName = model.Name,
                FriendlyName = model.Name,
            };
            item.SetModelInfo(_svc.Manifest.GetModelDefinitionByModelName(model.Name), true);
            item.Offline = true;
            _svc.EnsureDispatch(() => _printers.Add(item));
            NotifyItems(item, PrinterItemsChangedReason.PRINTER_ADDED_MANUALLY);
            AddSelectedPrinter(item, null);
        }

        /// <summary>
        /// A printer whose address is already listed is not added again; the first one stays.
        /// </summary>
        public void AddDiscoveredPrinter(IPrinterItem discoveredPrinter)
        {
            bool added = false;
            _svc.EnsureDispatch(() =>
            {
                if (GetDiscoveredPrinterByIp(discoveredPrinter.IpAddress) == null && !_printers.Contains(discoveredPrinter))
                {
                    _printers.Add(discoveredPrinter);
                    added = true;
                }
            });
            if (added)
            {
                NotifyItems(discoveredPrinter, PrinterItemsChangedReason.PRINTER_DISCOVERED);
            }
        }

        public void AddSelectedPrinter(IPrinterItem printerItem, IQueueItem queueItem)
        {
            _selected = printerItem;
            if (printerItem != null)
            {
                printerItem.QueueToInstall = queueItem;
            }
            var selection = new ObservableCollection<IPrinterItem>();
            if (printerItem != null)
            {
                selection.Add(printerItem);
            }
            foreach (var listener in _selectionListeners.ToList())
            {
                listener.OnPrinterSelectionChanged(selection);
            }
        }

        public void ClearAllPrinters()
        {
            _svc.EnsureDispatch(() => _printers.Clear());
            AddSelectedPrinter(null, null);
        }

        public void ClearNonQueuePrinters()
        {
            var queuePrinters = _svc.Queue.GetCurrentlyInstalledPrintQueues().Select(q => q.PrinterItem).ToList();
            _svc.EnsureDispatch(() =>
            {
                foreach (var printer in _printers.Where(p => !queuePrinters.Contains(p)).ToList())
                {
                    _printers.Remove(printer);
                }
            });
        }

        public IPrinterItem GetDiscoveredPrinterByIp(string ipAddress)
        {
            if (string.IsNullOrEmpty(ipAddress))
            {
                return null;
            }
            return _printers.ToList().FirstOrDefault(p => string.Equals(p.IpAddress, ipAddress, StringComparison.OrdinalIgnoreCase));
        }

        public ObservableCollection<IPrinterItem> GetPrinters()
        {
            return _printers;
        }

        public IPrinterItem GetSelectedPrinter()
        {
            return _selected;
        }

        public void RegisterPrintersChangedListener(IPrinterItemsChangedListener listener)
        {
            if (!_itemsListeners.Contains(listener))
            {
                _itemsListeners.Add(listener);
            }
        }

        public void RegisterPrinterSelectionChangedListener(IPrinterSelectionChangedListener listener)
        {
            if (!_selectionListeners.Contains(listener))
            {
                _selectionListeners.Add(listener);
            }
        }

        /// <summary>
        /// Searches for ManualSearchString (the -target address on the command line). When nothing
        /// usable answers, prompt holds the dialog for it and the result is null.
        /// </summary>
        public IPrinterItem GetTargetedDeviceForConnectToMe(out IPromptDialogData prompt)
        {
            prompt = null;
            if (SearchForSpecificDevice())
            {
                return GetSelectedPrinter();
            }
            prompt = GetBadPrinterError(!string.IsNullOrEmpty(ManualSearchDeviceType), ManualSearchDeviceType);
            return null;
        }

        /// <summary>
        /// Looks up ManualSearchString; a printer found is listed and selected. When the address
        /// answers with a model the manifest lacks, ManualSearchDeviceType names that model.
        /// </summary>
        public bool SearchForSpecificDevice()
        {
            ManualSearchDeviceType = null;
            string deviceType = null;
            var found = GetDiscoveredPrinterByIp(ManualSearchString) ?? _svc.Discovery.GetManual(ManualSearchString, out deviceType);
            if (found == null)
            {
                ManualSearchDeviceType = deviceType;
                return false;
            }
            AddDiscoveredPrinter(found);
            AddSelectedPrinter(GetDiscoveredPrinterByIp(found.IpAddress) ?? found, null);
            return true;
        }

        /// <summary>
        /// Each printer's queues are rated afresh against the installed queues, which the search's
        /// queue walk and each installation keep; the walk is not restarted here, as it empties
        /// that list at once and fills it again only seconds later.
        /// </summary>
        public void RefreshDiscoveredPrinterDriverState()
        {
            foreach (var printer in _printers.ToList())
            {
                _svc.Status.ResetQueuesForPrinter(printer);
                NotifyItems(printer, PrinterItemsChangedReason.UPDATE_UI);
            }
        }

        public void TrackUserEulaAction()
        {
            _svc.Telemetry.TrackEvent("EulaAccepted");
        }

        private void NotifyItems(IPrinterItem item, PrinterItemsChangedReason reason)
        {
            foreach (var listener in _itemsListeners.ToList())
            {
                listener.OnPrinterItemsChanged(item, reason);
            }
        }
    }
}
