/*
 * Registers the Service Bus notification helper with dependency injection and binds its options
 * from the caller's delegate, so resolving the interface yields a helper built from that
 * connection string.
 */
#region Using Directives

using System;

using CyteNia.Services.SignalR.Infrastructure.Helpers;
using CyteNia.Services.SignalR.Infrastructure.Interfaces;
using CyteNia.Services.SignalR.Infrastructure.Options;

using Microsoft.Extensions.DependencyInjection;

#endregion


namespace CyteNia.Services.SignalR.Infrastructure.Extensions
{
    public static class ServiceCollectionExtensions
    {
        /// <summary>
        /// Adds SignalRServiceBusHelper to service collection
        /// </summary>
        public static IServiceCollection AddSignalRServiceBusHelper(this IServiceCollection services, Action<SignalROptions> configureOptions)
        {
            // With a scoped lifetime, each scope gets its own helper and client, which the
            // container disposes when the scope ends.
            services.AddScoped<ISignalRServiceBusHelper, SignalRServiceBusHelper>();
            services.Configure(configureOptions);

            return services;
        }
    }
}
