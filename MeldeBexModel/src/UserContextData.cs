using System;
using System.Management;
using System.Text;

namespace MeldeBex.Model
{
    /// <summary>
    /// Implementation of the User Context Data interface
    /// </summary>
    public class UserContextData : IUserContextData
    {
        private IServices _svc;
        /// <summary>
        /// Constructor for UserContextData
        /// </summary>
        /// <param name="services"></param>
        public UserContextData(IServices services)
        {
            _svc = services;
        }

        #region IUserContextData Implementation

        /// <summary>
        /// Does printer use network publishing
        /// </summary>
        public bool UsesPublishing { get; set; }
        /// <summary>
        /// Initialize the state
        /// </summary>
        /// <returns></returns>
        public bool Initialize()
        {
            // The flag is taken from the installed software checked against the deployment
            // manifest.
            UsesPublishing = _svc.InstalledSoftware.IsPostscriptPassthroughRecommended(_svc.Manifest);
            // Always reports success; the outcome is held in UsesPublishing.
            return true;
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Return name as string
        /// </summary>
        /// <param name="queryObj"></param>
        /// <returns></returns>
        private static string NameObj(ManagementObject queryObj)
        {


            // Returns "-" when the object has no Name value, so the header line is never blank.
            return queryObj["Name"]?.ToString() ?? "-";
        }
        /// <summary>
        /// Print the elements of a object
        /// </summary>
        /// <param name="queryObj"></param>
        /// <param name="tag"></param>
        private static bool DisplayObj(ManagementObject queryObj, string tag = "")
        {
            bool result = true;
            sb.AppendLine(NameObj(queryObj));
            foreach (var member in queryObj.Properties)
            {
                // The name is already printed as the header line, so it is skipped here regardless
                // of case.
                if (member.Name.ToLower() != "name")
                {
                    sb.AppendLine(string.Format("{0}={1}", member.Name, queryObj[member.Name]));
                }
            }
            Console.WriteLine(sb.ToString());
            Console.WriteLine("Continue" + tag);
            // Any reply starting with "n" or "N" stops; every other reply, including an empty
            // line, continues.
            if (Console.ReadLine().ToLower().StartsWith("n"))
            {
                result = false;
            }
            sb.Clear();
            return result;
        }

        #endregion

        #region Private Members

        /// <summary>
        /// One buffer is shared by every call and every instance. DisplayObj clears it after
        /// writing, so each call starts empty.
        /// </summary>
        static StringBuilder sb = new StringBuilder();

        #endregion
    }
}
