using System;
using System.Collections.Generic;

namespace SmartStartInterfaces
{
    /// <summary>
    /// Provides the service loader with the necessary implementation information
    /// </summary>
    public interface IServiceLoader
    {
        /// <summary>
        /// Creates and wires every service into svc; testListener may supply test implementations.
        /// </summary>
        void CreateServices(IServices svc, 
                            IContentContainer container, 
                            ICmdLineArgumentsHandler cmdArgs, 
                            Dictionary<String,Object> parms, 
                            IServiceProvider serviceProvider,
                            ITestListener testListener);
    }
}
