namespace MeldeBex.Model
{
    public partial class StarterNetwork : INetworkSvc
    {
        /// <summary>
        /// This does nothing in this class.
        /// </summary>
        public void CleanUpAfterInstallation()
        {
        }
    }
}
