using CyteNia.Services.SignalR.Infrastructure.Extensions;
using CyteNia.Services.SignalR.Infrastructure.Interfaces;
using Microsoft.Extensions.DependencyInjection;
using Xunit;

namespace Tests;

public class SignalRTests
{
    private static ServiceProvider Provider(string connectionString) => new ServiceCollection()
        .AddSignalRServiceBusHelper(x => x.ConnectionString = connectionString)
        .BuildServiceProvider();

    [Fact]
    public async Task HelperIsBuiltFromTheConfiguredConnectionStringAndSwallowsSendFailures()
    {
        using var provider = Provider("Endpoint=sb://localhost/;SharedAccessKeyName=RootManageSharedAccessKey;SharedAccessKey=a2V5");
        var helper = provider.GetRequiredService<ISignalRServiceBusHelper>();

        await helper.RefreshFilesTableAsync(Guid.NewGuid(), Guid.NewGuid(), Guid.NewGuid(), Guid.NewGuid(), Guid.NewGuid());

        using var broken = Provider("not a connection string");
        Assert.ThrowsAny<FormatException>(() => broken.GetRequiredService<ISignalRServiceBusHelper>());
    }
}
