/*
 * Registers the sharding service as a single shared instance and applies the given delegate to
 * ShardingOptions, returning the collection for chaining.
 */
using System;
using BriteRa.Services.SqlServer.Options;
using BriteRa.Services.SqlServer.Sharding;
using Microsoft.Extensions.DependencyInjection;

namespace BriteRa.Services.SqlServer.Extensions;

public static class ServiceCollectionExtensions
{
    public static IServiceCollection AddSharding(this IServiceCollection services, Action<ShardingOptions> configureOptions)
    {
        // Sharding servisini ekle
        services.AddSingleton<IShardingService, ShardingService>();
        services.Configure(configureOptions);

        return services;
    }
}
