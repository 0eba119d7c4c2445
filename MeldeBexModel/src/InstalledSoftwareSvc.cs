using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Management.Automation;
using System.Text.RegularExpressions;
using System.Xml.Linq;

namespace MeldeBex.Model
{
	public class InstalledSoftwareSvc : IInstalledSoftwareSvc
	{
		private IServices _svc;
		private IOperatingSystem _os;
		private ILogEvent log;
		private IInstallFunctions installFunctions;

		private bool isLive;
		private bool _UsesPublishing;
		private Collection<PSObject> InstalledPrinterDrivers;

		private InstalledDriverTypes _installedDriverTypes;

		PowerShell PowerShellConsole = PowerShell.Create();
		private Dictionary<string, Tuple<string, string>> _InstalledObrefenIPPPrintQueueProperties = new Dictionary<string, Tuple<string, string>>();
		/// <summary>
		/// Static, so every instance shares one list; a later constructor replaces it for all
		/// earlier instances too.
		/// </summary>
		private static List<Tuple<string, string, string, ulong>> _InstalledObrefenPrinterDrivers = new List<Tuple<string, string, string, ulong>>();//name,pdl,version string,version number

		public InstalledSoftwareSvc(IServiceProvider sp, IServices svc, IInstallFunctions functions)
		{
			log = sp.GetService(typeof(ILogEvent)) as ILogEvent;
			_svc = svc;
			_os = svc.OperatingSystem;
			installFunctions = functions;
			Reset();
			CheckAndUpdateInstalledPrinterDriver();
			// Must run after CheckAndUpdateInstalledPrinterDriver, which fills the WMI driver list
			// this reads.
			_InstalledObrefenPrinterDrivers = GetInstalledObrefenPrinterDrivers();
			CheckAndUpdateInstalledObrefenIPPPrintQueueProperties();
		}

		public bool UsesPublishing
		{
			get
			{
				// The first read caches the result; Reset clears isLive so the next read scans the
				// registry again.
				if (isLive) return _UsesPublishing;
				isLive = true;

				_UsesPublishing = IsPostscriptPassthroughRecommended(_svc.Manifest);
				return _UsesPublishing;
			}
		}

		/// <summary>
		/// Clears cached state for this service, so that you can usefully call again and get a live result.
		/// </summary>
		public void Reset()
		{
			isLive = false;
			installFunctions.DesktopStatus = null;
		}

		public bool IsPostscriptPassthroughRecommended(IManifestSvc manifest)
		{
			try
			{
				// Checks the 64-bit and the 32-bit uninstall keys; a match in either is enough.
				return
					HasInstalledPassthroughTrigger(@"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall", manifest) ||
					HasInstalledPassthroughTrigger(@"SOFTWARE\WOW6432Node\Microsoft\Windows\CurrentVersion\Uninstall", manifest);
			}
			catch (Exception ex)
			{
				log.LogEvent(ex.Message, true);
				// Any failure, such as a bad pattern in the manifest, counts as not recommended
				// rather than failing the caller.
				return false;
			}
		}

		public bool HasInstalledPassthroughTrigger(string keyLocation, IManifestSvc manifest)
		{
			// Patterns match case-insensitively anywhere in the DisplayName.
			var passthroughTriggers = manifest.GetPassthroughRecommendedPatternList()
				.Select(t => new Regex(t, RegexOptions.IgnoreCase));

			return _os.IterateRegistryKeysMachine(keyLocation, "DisplayName", (path, key, val) =>
			{
				var display = Convert.ToString(val);

				if (passthroughTriggers.Any(t => t.IsMatch(display)))
				{
					log.LogEvent($"path={path} key={key} val={val} matched!", false);
					return true;
				}

				return false;
			});
		}

		/// <summary>
		/// Returns the version of the driver in uint64 format.
		/// </summary>
		/// <param name="driverId">driver name ID</param>
		/// <returns>version</returns>
		public ulong GetInstalledVersionAsUlong(string driverId)
		{
			string StrVersion = "";
			try
			{
				StrVersion = installFunctions.GetInstalledVersion(driverId);
				if (string.IsNullOrEmpty(StrVersion))
				{
					// 0 means no version known; callers ordering by Item4 put such drivers last.
					return 0;
				}
				// Each part must fit a ushort (0 to 65535); a larger or non-numeric part throws
				// and the catch below returns 0.
				ushort[] versionParts = StrVersion.Split('.').Select(p => ushort.Parse(p)).ToArray();
				return VersionFromUshortsToUInt64(versionParts);
			}
			catch (Exception ex)
			{
				log.LogEvent("Bad version: " + StrVersion + " for driver " + driverId + "....msg=" + ex.Message, true);
				return 0;
			}
		}

		/// <summary>
		/// Converts the version stored in ushort array into uInt64 array
		/// </summary>
		/// <param name="input">ushort array</param>
		/// <returns>ulong version</returns>
		private ulong VersionFromUshortsToUInt64(ushort[] input)
		{
			List<byte> myBytes = new List<byte>();
			for (int i = 3; i >= 0; i--)
			{
				byte[] temp = BitConverter.GetBytes(input[i]);
				myBytes.Add(temp[0]);
				myBytes.Add(temp[1]);
			}
			return BitConverter.ToUInt64(myBytes.ToArray(), 0);
		}

		/// <summary>
		/// Installed printer drivers: name, PDL, version string and version number.
		/// </summary>
		public List<Tuple<string, string, string, ulong>> InstalledObrefenPrinterDrivers
		{
			get
			{
				return _InstalledObrefenPrinterDrivers;
			}
		}

		/// <summary>
		/// Check the InstallPrinterDrivers and update with the latest.
		/// </summary>
		private void CheckAndUpdateInstalledPrinterDriver()
		{
			PowerShellConsole.AddCommand("Get-WmiObject");
			PowerShellConsole.AddParameter("Class", "Win32_PrinterDriver");
			InstalledPrinterDrivers = PowerShellConsole.Invoke();
			PowerShellConsole.Commands.Clear();
		}

		/// <summary>
		/// Gets all the installed drivers that are available
		/// </summary>
		/// <returns>List<Tuple<string, string, string, ulong>></returns>
		private List<Tuple<string, string, string, ulong>> GetInstalledObrefenPrinterDrivers()
		{
			var info = new List<Tuple<string, string, string, ulong>>();
			// Arm64 devices get an empty driver list; their queues are read through the IPP path
			// instead.
			if (_svc.Env.IsArm64Device()) return info;
			List<string> alternateDriverNames = _svc.Manifest.GetAlternateDriverNames(); //get all alternate driver names from the manifest properties.
			foreach (PSObject PrinterDriver in InstalledPrinterDrivers)
			{
				string DriverName = (PrinterDriver.Members["Name"].Value).ToString();
				string driverPath = (PrinterDriver.Members["DriverPath"].Value).ToString();
				ulong versionNumber = GetInstalledVersionAsUlong(DriverName);
				log.LogEvent(string.Format("GetInstalledPrinterDrivers: {0} has version {1}", DriverName, versionNumber), false);
				// Item3 holds the WMI Version value, which the lookups below compare with "3" and
				// "4" to tell V3 from V4 drivers.
				string Version = (PrinterDriver.Members["Version"].Value).ToString();
                // Keeps only drivers whose name holds "Obrefen" or any manifest alternate name;
                // all other drivers are logged but dropped.
                if (DriverName.Contains("Obrefen") || alternateDriverNames.Any(DriverName.Contains))
				{
					string Type = "PCLm";
					// PCL6 is tested before PS, so a name holding both is typed PCL6; a name
					// holding neither is typed PCLm.
					if (DriverName.Contains("PCL6")) Type = "PCL6";
					else if (DriverName.Contains("PS")) Type = "PS";
					info.Add(new Tuple<string, string, string, ulong>(DriverName, Type, Version, versionNumber));
				}
			}
			return info;
		}

		private Tuple<string,string> getPnpDevicePropertyByInstanceID(string instanceId)
		{
			string queueDevName = string.Empty;
			string queueModelName = string.Empty;
			try
			{
				string cmd = @"param($instanceId) Get-PnpDeviceProperty -InstanceID $instanceId | where {$_.Data -like ""*Ipp/print*"" -or $_.Data -like ""*MFG:Obrefen*"" -or $_.Data -like ""*MANUFACTURER:Obrefen*""} | select Data";
				PowerShellConsole.AddScript(cmd).AddParameter("instanceId", instanceId);
				Collection<PSObject> psDevicePropList = PowerShellConsole.Invoke();
				PowerShellConsole.Commands.Clear();
				// Only devices whose properties name Obrefen as maker are read; otherwise both
				// returned strings stay empty.
				if (psDevicePropList.Where(d => d.ToString().Contains("MFG:Obrefen") || d.ToString().Contains("MANUFACTURER:Obrefen")).Count() > 0)
				{
					bool isDevNameFound = false;
					foreach (PSObject itm in psDevicePropList)
					{
						string strItem = itm.ToString();
						if (strItem.Contains(@"ipp/print") && !isDevNameFound)
						{
							isDevNameFound = true;
							queueDevName = strItem.Split('/')?[2].Split(':')?[0];
						}
						else if (strItem.Contains("MFG:Obrefen") || strItem.Contains("MANUFACTURER:Obrefen"))
						{
							var props = strItem.Split(';');
							foreach (var prop in props)
							{
								if (prop.Contains("MDL") || prop.Contains("MODEL"))
								{
									// A later MDL or MODEL entry overwrites an earlier one, so the
									// last one wins.
									queueModelName = prop.Split(':')?[1]?.ToString().Trim();
								}
							}
						}
					}
				}
			}
			catch (Exception e)
			{
				// Failures are logged and yield empty strings, which the caller treats as no
				// device found.
				log.LogEvent("Exception on getPnpDevicePropertyByInstanceID: Message " + e.Message, false);
			}
			return new Tuple<string, string>(queueDevName, queueModelName);
		}

		private Tuple<string, string> GetIPPQueueProperties(string QueueName)
		{
			//Get the IPP print queue properties.
			string cmd = @"param($queueName) Get-PnpDevice | Where-Object {$_.name -like $queueName } | select Name,InstanceId";
			PowerShellConsole.AddScript(cmd).AddParameter("queueName", QueueName);
			var psDevicelist = PowerShellConsole.Invoke();
			PowerShellConsole.Commands.Clear();
			//Find the IPP device; return null when there is none.
			foreach (PSObject nDevice in psDevicelist)
			{
				string InstanceId = (nDevice.Members["InstanceId"].Value)?.ToString();
				// Only the first device whose InstanceId holds \IPP\ is used.
				if (InstanceId.Contains(@"\IPP\"))
				{//the print queue is a ipp queue, get the pnp device properties.
					return getPnpDevicePropertyByInstanceID(InstanceId);
				}
			}
			return null;
		}

		/// <summary>
		/// Check and update installed ipp queue properties. Manufacturer and Device ID
		/// </summary>
		public void CheckAndUpdateInstalledObrefenIPPPrintQueueProperties()
		{
			//Only for arm64 devices.
			if (!_svc.Env.IsArm64Device())
			{
				return;
			}
			_InstalledObrefenIPPPrintQueueProperties.Clear();
			// Only queues using the Microsoft IPP Class Driver are looked at.
			PowerShellConsole.AddScript(@"Get-Printer | Where-Object {$_.DriverName -like ""Microsoft IPP Class Driver""} | select name");
			var psPrinterList = PowerShellConsole.Invoke();
			PowerShellConsole.Commands.Clear();
			foreach (PSObject nPrinter in psPrinterList)
			{
				string QueueName = (nPrinter.Members["Name"].Value).ToString();
				var result = GetIPPQueueProperties(QueueName);
				if (result != null)
				{// got something from the pnp properties
					string DeviceName = result?.Item1;
					string ModelName = result?.Item2;
					// Queues with no device name are skipped; a repeated queue name keeps its
					// first entry.
					if (DeviceName != string.Empty && !_InstalledObrefenIPPPrintQueueProperties.ContainsKey(QueueName))
					{
						_InstalledObrefenIPPPrintQueueProperties.Add(QueueName,new Tuple<string, string>(DeviceName,ModelName));
					}
				}				
			}
		}

		public Dictionary<string,Tuple<string,string>> GetInstalledObrefenIPPPrintQueueProperties()
		{
			// Returns a copy so callers cannot change the cached map.
			return _InstalledObrefenIPPPrintQueueProperties.ToDictionary(item => item.Key, item => item.Value);
		}

		/// <summary>
		/// Refresh the values from the system.
		/// </summary>
		public void RefreshInstalledObrefenPrinterDrivers()
		{
			// The list is shared by all instances, so clearing it is seen by each of them before
			// the new list is put in place.
			_InstalledObrefenPrinterDrivers.Clear();
			_InstalledObrefenPrinterDrivers = GetInstalledObrefenPrinterDrivers();
		}

		/// <summary>
		/// Add a new Printer driver installed to the installed list for processing.
		/// Used when need to update the installed driver list after a install.
		/// </summary>
		/// <param name="info">Tuple<string, string, string, ulong></param>
		public void UpdateInstalledObrefenPrinterDriversList(Tuple<string, string, string, ulong> info)
		{
			_InstalledObrefenPrinterDrivers.Add(info);
			// Recomputes _installedDriverTypes using the added driver's name as the model name.
			CheckIfRequiredDriversInstalled(info.Item1); //update the driver
		}

		/// <summary>
		/// Returns the installed driver types V3/V4.
		/// </summary>
		/// <returns></returns>
		public InstalledDriverTypes GetInstalledDriverTypes()
		{
			return _installedDriverTypes;
		}

		/// <summary>
		/// Update installed pdl's based on manifest best driver logic
		/// </summary>
		/// <param name="ModelName">Model Name</param>
		/// <param name="V4PsFound">V4 Ps found.</param>
		/// <param name="V4Pcl6Found">V4 PCL6</param>
		/// <param name="V4PclmFound">V4 PCLm</param>
		/// <param name="V3PsFound">V3 Ps found</param>
		/// <param name="V3Pcl6Found">V3 PCL6 found</param>
		/// <param name="V3PclmFound">V3 PCLm Found</param>
		public void UpdateInstalledPDLWithObrefenPrinterDriversList(string ModelName, ref bool V3PsFound, ref bool V3Pcl6Found, ref bool V3PclmFound, ref bool V4PsFound, ref bool V4Pcl6Found, ref bool V4PclmFound)
		{
			List<Tuple<string, string>> V3DriverNamesWithPdl = new List<Tuple<string, string>>();
			// Get a printerdefinition
			XElement modelDefinition = _svc.Manifest.GetPrinterDefinitionForModel(null, ModelName);
			if (modelDefinition != null)
			{
				V3DriverNamesWithPdl = _svc.Manifest.GetV3DriverNamesWithPdlInfo(modelDefinition);
			}
			//Check if the model contains only Obrefen or Alternative driver. if not remove the keyword Obrefen from the keyword.
			string DriverNameWithoutObrefenKeyword = (ModelName.StartsWith("Obrefen ")) ? ModelName.Substring(8) : ModelName;
			//Get the V4 Drivers
			V4PsFound = _InstalledObrefenPrinterDrivers.Where(d => (d.Item1.Contains(ModelName) || d.Item1.Contains(DriverNameWithoutObrefenKeyword)) && ((d.Item2.ToLower() == "ps") && d.Item3.Equals("4"))).Count() > 0;
			V4Pcl6Found = _InstalledObrefenPrinterDrivers.Where(d => (d.Item1.Contains(ModelName) || d.Item1.Contains(DriverNameWithoutObrefenKeyword)) && ((d.Item2.ToLower() == "pcl6") && d.Item3.Equals("4"))).Count() > 0;
			V4PclmFound = _InstalledObrefenPrinterDrivers.Where(d => (d.Item1.Contains(ModelName) || d.Item1.Contains(DriverNameWithoutObrefenKeyword)) && ((d.Item2.ToLower() == "pclm") && d.Item3.Equals("4"))).Count() > 0;
			// Cleared first so a PDL missing from the manifest list reports not found.
			V3PsFound = V3Pcl6Found = V3PclmFound = false;
			if (V3DriverNamesWithPdl.Count > 0)
			{
				foreach (Tuple<string, string> V3DriverNameWithPdl in V3DriverNamesWithPdl)
				{
					// A PDL counts as found when the driver of any manifest entry of that PDL is installed.
					if (V3DriverNameWithPdl.Item1.Equals("ps"))
					{
						V3PsFound |= _InstalledObrefenPrinterDrivers.Where(d => (d.Item1.Contains(V3DriverNameWithPdl.Item2) || d.Item1.Contains("Obrefen GPD")) && ((d.Item2.ToLower() == "ps") && d.Item3.Equals("3"))).Count() > 0;
					}
					else if (V3DriverNameWithPdl.Item1.Equals("pcl6"))
					{
						V3Pcl6Found |= _InstalledObrefenPrinterDrivers.Where(d => (d.Item1.Contains(V3DriverNameWithPdl.Item2) || d.Item1.Contains("Obrefen GPD")) && ((d.Item2.ToLower() == "pcl6") && d.Item3.Equals("3"))).Count() > 0;
					}
					else if (V3DriverNameWithPdl.Item1.Equals("pclm"))
					{
						V3PclmFound |= _InstalledObrefenPrinterDrivers.Where(d => (d.Item1.Contains(V3DriverNameWithPdl.Item2) || d.Item1.Contains("Obrefen GPD")) && ((d.Item2.ToLower() == "pclm") && d.Item3.Equals("3"))).Count() > 0;
					}
				}
			}
			else
			{
				V3PsFound = _InstalledObrefenPrinterDrivers.Where(d => (d.Item1.Contains("Obrefen Global Print Driver") || d.Item1.Contains("Obrefen GPD")) && (((d.Item2.ToLower() == "ps")) && d.Item3.Equals("3"))).Count() > 0;
				V3Pcl6Found = _InstalledObrefenPrinterDrivers.Where(d => (d.Item1.Contains("Obrefen Global Print Driver") || d.Item1.Contains("Obrefen GPD")) && (((d.Item2.ToLower() == "pcl6")) && d.Item3.Equals("3"))).Count() > 0;
				V3PclmFound = _InstalledObrefenPrinterDrivers.Where(d => (d.Item1.Contains("Obrefen Global Print Driver") || d.Item1.Contains("Obrefen GPD")) && (((d.Item2.ToLower() == "pclm")) && d.Item3.Equals("3"))).Count() > 0;
			}
		}

		/// <summary>
		/// If Reconfigure driver name to match pdl pick the highest version.
		/// </summary>
		/// <param name="pdl">Current PDL</param>
		/// <param name="driverName">driver name</param>
		public void CheckAndUpdateDriverNameIfRequired(PDL pdl, ref string driverName)
		{
			// Runs only when a V3 "Obrefen GPD" driver of the wanted PDL exists; any PDL other
			// than PS looks for PCL6.
			if (_InstalledObrefenPrinterDrivers.Where(d => (d.Item1.Contains("Obrefen GPD")) && (((d.Item2 == ((pdl == PDL.PS) ? "PS" : "PCL6")) && d.Item3 == "3"))).ToList().Count() > 0)
			{
				var pDriver =
					(from d in _InstalledObrefenPrinterDrivers.Where(d => ((d.Item2 == ((pdl == PDL.PS) ? "PS" : "PCL6")) && d.Item3 == "3")).ToList()
					 orderby d.Item4 descending
					 select d).ToList().FirstOrDefault();
				var results = pDriver.Item1.Split(',');
				// The name is changed only when it splits into exactly three comma parts; the
				// first part is taken.
				if (results.Length == 3)
				{
					driverName = results[0];
				}
			}
		}

		/// <summary>
		/// General Purpose function to test if random list of PrinterDrivers in a tuple value contains a modelname.
		/// </summary>
		/// <param name="ModelName">Model Name</param>
		/// <returns></returns>
		public bool CheckIfRequiredDriversInstalled(string ModelName)
		{
			bool Found = false;
			// Defaults to V4 when the model has no manifest definition.
			string RecommendedPlatformVersion = "V4";
			List<Tuple<string, string>> V3DriverNamesWithPdl = new List<Tuple<string, string>>();
			// Get a printerdefinition
			XElement modelDefinition = _svc.Manifest.GetPrinterDefinitionForModel(null, ModelName);
			if (modelDefinition != null)
			{
				RecommendedPlatformVersion = _svc.Manifest.GetRecommendedPlatformVersionFromModelDefinition(modelDefinition);
				V3DriverNamesWithPdl = _svc.Manifest.GetV3DriverNamesWithPdlInfo(modelDefinition);
			}
			//Check if the model contains only Obrefen or Alternative driver. if not remove the keyword Obrefen from the keyword.
			string DriverNameWithoutObrefenKeyword = (ModelName.StartsWith("Obrefen ")) ? ModelName.Substring(8) : ModelName;
			//Check for 4.0 drivers first.
			if (_InstalledObrefenPrinterDrivers.Where(d => (d.Item1.Contains(ModelName) || d.Item1.Contains(DriverNameWithoutObrefenKeyword)) && d.Item3.Equals("4")).Count() > 0)
			{
				_installedDriverTypes = InstalledDriverTypes.V4_ONLY_INSTALLED;
				Found = true;
			}
			//check for 3.0 drivers now
			if (RecommendedPlatformVersion.Equals("V3") || Found == false)
			{
				foreach (Tuple<string, string> V3DriverNameWithPdl in V3DriverNamesWithPdl)
				{
					if (_InstalledObrefenPrinterDrivers.Where(d => (d.Item1.Contains(V3DriverNameWithPdl.Item2) || d.Item1.Contains("Obrefen GPD")) && d.Item3.Equals("3")).Count() > 0)
					{
						_installedDriverTypes = InstalledDriverTypes.V3_ONLY_INSTALLED;
						Found = true;
						break;
					}
				}
				//if still not found check if Obrefen GPD exists
				if (_InstalledObrefenPrinterDrivers.Where(d => (d.Item1.Contains("Obrefen Global Print Driver ") || d.Item1.Contains("Obrefen GPD")) && d.Item3.Equals("3")).Count() > 0)
				{
					_installedDriverTypes = InstalledDriverTypes.V3_ONLY_INSTALLED;
					Found = true;
				}
			}
			// When nothing matches, _installedDriverTypes keeps whatever an earlier call set.
			return Found;
		}
	}
}
