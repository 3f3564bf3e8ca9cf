/*
 * Checks that the SignalR Service Bus helper sends refresh messages that a local Service Bus stub
 * process receives. The helper is registered through the same extension the Sidekick uses, with
 * the connection string from the Sidekick's embedded settings. An event handler collects the
 * stub's standard output on a concurrent queue, and WaitForMessage takes one line per call, so
 * each helper call is followed by one wait. The test ends by showing that a malformed connection
 * string makes resolving the helper throw a FormatException.
 */
using System.Collections.Concurrent;
using System.Diagnostics;
using System.Text.Json;
using CyteNia.Services.SignalR.Infrastructure.Extensions;
using CyteNia.Services.SignalR.Infrastructure.Interfaces;
using CyteNia.Tools.Sidekick;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Xunit;

namespace Tests;

/// <summary>
/// Library 003 as the Sidekick joins it, with the connection string from its embedded settings, against
/// the Service Bus stand-in.
/// </summary>
public class SignalRTests
{
    /// <summary>
    /// Each call builds its own container, so the valid and the malformed connection strings get
    /// separate registrations; the caller disposes it.
    /// </summary>
    private static ServiceProvider Provider(string connectionString) => new ServiceCollection()
        .AddSignalRServiceBusHelper(x => x.ConnectionString = connectionString)
        .BuildServiceProvider();

    private static string SidekickConnectionString() => new ConfigurationBuilder()
        .AddJsonStream(typeof(Config).Assembly.GetManifestResourceStream("CyteNia.Tools.Sidekick.appsettings.Production.json"))
        .Build()
        .GetConnectionString("AzureStorageConnection");

    /// <summary>
    /// Polls every 100 ms for up to 30 seconds. Each stub line must start with
    /// "NotificationsSignalR " and is parsed as JSON from after that prefix.
    /// </summary>
    private static JsonElement WaitForMessage(ConcurrentQueue<string> lines)
    {
        var watch = Stopwatch.StartNew();
        while (watch.Elapsed < TimeSpan.FromSeconds(30))
        {
            if (lines.TryDequeue(out var line))
            {
                Assert.StartsWith("NotificationsSignalR ", line);
                return JsonDocument.Parse(line["NotificationsSignalR ".Length..]).RootElement;
            }
            Thread.Sleep(100);
        }

        throw new TimeoutException("No message reached the Service Bus stand-in.");
    }

    [Fact]
    public async Task RefreshMessagesReachTheNotificationsQueue()
    {
        // Runs the stub's built Debug output under the solution root found by UpdaterTests, so the
        // stub must be built first.
        var info = new ProcessStartInfo("dotnet", Path.Combine(UpdaterTests.Root, "stubs", "ServiceBus", "bin", "Debug", "net10.0", "ServiceBus.dll"))
        {
            RedirectStandardOutput = true,
            RedirectStandardError = true
        };
        using var stub = Process.Start(info);
        try
        {
            var lines = new ConcurrentQueue<string>();
            // A null Data marks the end of the stream and is not queued.
            stub.OutputDataReceived += (_, e) => { if (e.Data != null) lines.Enqueue(e.Data); };
            stub.BeginOutputReadLine();
            // Nothing is sent until the stub reports on standard error that it is listening.
            Assert.Contains("listening", await stub.StandardError.ReadLineAsync());

            using var provider = Provider(SidekickConnectionString());
            var helper = provider.GetRequiredService<ISignalRServiceBusHelper>();
            Guid account = Guid.NewGuid(), environment = Guid.NewGuid(), user = Guid.NewGuid(), record = Guid.NewGuid(), folder = Guid.NewGuid();

            await helper.RefreshFilesTableAsync(account, environment, user, record, folder);
            var files = WaitForMessage(lines);
            Assert.Equal(0, files.GetProperty("Type").GetInt32());
            Assert.Equal(record, files.GetProperty("RecordId").GetGuid());
            Assert.Equal(folder, files.GetProperty("FolderId").GetGuid());
            Assert.Equal(user, files.GetProperty("UserId").GetGuid());

            // The pending-bin refresh takes no record, so its RecordId arrives as Guid.Empty.
            await helper.RefreshPendingBinTableAsync(account, environment, user);
            var pendingBin = WaitForMessage(lines);
            Assert.Equal(1, pendingBin.GetProperty("Type").GetInt32());
            Assert.Equal(account, pendingBin.GetProperty("AccountId").GetGuid());
            Assert.Equal(environment, pendingBin.GetProperty("EnvironmentId").GetGuid());
            Assert.Equal(Guid.Empty, pendingBin.GetProperty("RecordId").GetGuid());
        }
        finally
        {
            stub.Kill();
        }

        // Building the provider succeeds; the FormatException comes only when the helper is
        // resolved.
        using var broken = Provider("not a connection string");
        Assert.ThrowsAny<FormatException>(() => broken.GetRequiredService<ISignalRServiceBusHelper>());
    }
}
