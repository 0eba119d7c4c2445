using System;
using System.Collections.ObjectModel;
using System.Management.Automation;
using System.Management.Automation.Runspaces;

namespace MiviRa.Utils
{
    /// <summary>
    /// Represents a helper class for executing PowerShell commands.
    /// </summary>
    public class PowerShellHelper
    {
        private static PowerShellHelper _psObject = null;
        private static InitialSessionState state = null;
        private static Runspace runspace = null;
        private static PowerShell shell = null;
        private static readonly object _lock = new object();
        
        /// <summary>
        /// The runspace and shell are static and created once by the singleton; they are never
        /// disposed here.
        /// </summary>
        private PowerShellHelper()
        {
            state = InitialSessionState.CreateDefault();
            runspace = RunspaceFactory.CreateRunspace(state);
            runspace.Open();
            shell = PowerShell.Create();
            shell.Runspace = runspace;
        }

        /// <summary>
        /// Gets the instance of the PowerShellHelper class.
        /// </summary>
        public static PowerShellHelper Instance
        {
            get
            {
                lock (_lock)
                {
                    if (_psObject == null)
                    {
                        _psObject = new PowerShellHelper();
                    }
                    return _psObject;
                }
            }
        }

        /// <summary>
        /// Executes a PowerShell command and returns the query results.
        /// </summary>
        /// <param name="sQuery">The PowerShell command to be executed.</param>
        /// <returns>A collection of PSObject representing the query results.</returns>
        public Collection<PSObject> GetQueryResults(string sQuery)
        {
            System.Collections.ObjectModel.Collection<PSObject> results = null;
            try
            {
                // The same lock guards creation and every call, so scripts run one at a time on
                // the shared shell.
                lock (_lock)
                {
                    if (shell != null)
                    {
                        shell.AddScript(sQuery);
                        try
                        {
                            results = shell.Invoke();
                        }
                        finally
                        {
                            // Commands are cleared, even when Invoke throws, so the next AddScript
                            // does not append to this script.
                            shell.Commands.Clear();
                        }
                    }
                }
            }
            catch(Exception e) { MiviRaLogger.DebugLog(e.Message); }
            // Null on failure or when no shell exists, so callers must check before use.
            return results;
        }
    }
}
