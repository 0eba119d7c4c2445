/*
 * Exposes a Microsoft DI ServiceCollection and a settable IServiceProvider.
 */
using Microsoft.Extensions.DependencyInjection;
using System;

namespace SmartStartInterfaces
{
    public interface IServiceController
    {
        IServiceProvider Svcs { get; set; }
        ServiceCollection ServiceControl { get; }
    }
}
