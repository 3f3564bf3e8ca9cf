/*
 * Tests the Sidekick's local store and helpers against a real SQLite file. The constructor points
 * LocalApplicationData at a new temporary folder, builds the container and migrates, and Dispose
 * tears it all down. xUnit creates a new instance for each test, so each test starts from an empty
 * store in its own folder. Handlers are singletons resolved from the root provider, while the
 * scoped context is resolved through a scope.
 */
using AutoMapper;
using BriteRa.Services.SqlServer.Repositories;
using CyteNia.Services.SignalR.Infrastructure.Extensions;
using CyteNia.Tools.Sidekick;
using CyteNia.Tools.Sidekick.Context;
using CyteNia.Tools.Sidekick.DTOs.Requests;
using CyteNia.Tools.Sidekick.Handlers.FileHandlers;
using CyteNia.Tools.Sidekick.Handlers.UserPreferenceHandlers;
using CyteNia.Tools.Sidekick.Infrastructure;
using CyteNia.Tools.Sidekick.Infrastructure.Extensions;
using CyteNia.Tools.Sidekick.ViewModels;
using Microsoft.Data.Sqlite;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using Xunit;

namespace Tests;

/// <summary>
/// The Sidekick's store, joined as App.ConfigureServices joins it, with LocalApplicationData in a
/// temporary folder.
/// </summary>
public class SidekickStoreTests : IDisposable
{
    /// <summary>
    /// Each test instance gets its own unique folder, which Dispose deletes.
    /// </summary>
    private readonly string _data = Directory.CreateTempSubdirectory().FullName;
    private readonly ServiceProvider _services;
    private readonly Guid _account = Guid.NewGuid();
    private readonly Guid _environment = Guid.NewGuid();
    private readonly Guid _folder = Guid.NewGuid();
    private readonly Guid _record = Guid.NewGuid();

    public SidekickStoreTests()
    {
        // On Unix, .NET takes LocalApplicationData from XDG_DATA_HOME, so Config's folders and
        // data.bin resolve under _data.
        Environment.SetEnvironmentVariable("XDG_DATA_HOME", _data);
        Directory.CreateDirectory(Config.FilesLocation);

        var services = new ServiceCollection();
        // The profile is named rather than found by scanning, which would load the assembly's WPF types.
        services.AddAutoMapper(x => x.AddProfile<MappingProfile>());
        // The cast picks the overload that takes an Action<DbContextOptionsBuilder>, because a
        // bare null would be ambiguous. With no options passed, the provider and file come from
        // AppDbContext itself.
        services.AddDbContext<AppDbContext>((Action<DbContextOptionsBuilder>)null, ServiceLifetime.Scoped);
        // This is an open generic registration, so any IGenericRepository<entity, context> pair
        // resolves to GenericRepository with the same arguments.
        services.AddSingleton(typeof(IGenericRepository<,>), typeof(GenericRepository<,>));
        services.AddSignalRServiceBusHelper(x => x.ConnectionString = "Endpoint=sb://localhost;SharedAccessKeyName=key;SharedAccessKey=a2V5;UseDevelopmentEmulator=true");
        services.AddSingleton<IFileQueryHandler, FileQueryHandler>();
        services.AddSingleton<IFileCommandHandler, FileCommandHandler>();
        services.AddSingleton<IUserPreferenceCommandHandler, UserPreferenceCommandHandler>();
        services.AddSingleton<IUserPreferenceQueryHandler, UserPreferenceQueryHandler>();
        _services = services.BuildServiceProvider();
        Migrate();
    }

    public void Dispose()
    {
        _services.Dispose();
        // Pooled connections can keep data.bin open. Clearing the pools releases the file before
        // the folder is deleted.
        SqliteConnection.ClearAllPools();
        Directory.Delete(_data, true);
    }

    private void Migrate()
    {
        // AppDbContext is scoped, so it is resolved and disposed through a scope of its own.
        using var scope = _services.CreateScope();
        var dbContext = scope.ServiceProvider.GetRequiredService<AppDbContext>();
        dbContext.InitDbFile();
        dbContext.Database.Migrate();
    }

    private T Get<T>() => _services.GetRequiredService<T>();

    /// <summary>
    /// Every file shares the test's account, folder and record. Only the environment can be
    /// overridden, which lets a test put a file in another environment.
    /// </summary>
    private CreateFileRequest NewFile(string name, Guid? environment = null) => new()
    {
        Id = Guid.NewGuid(),
        AccountId = _account,
        EnvironmentId = environment ?? _environment,
        FolderId = _folder,
        RecordId = _record,
        Name = name,
        LocationPath = Config.FilesLocation
    };

    [Fact]
    public void MigrationCreatesBothTablesOnceInDataBin()
    {
        // This is the second Migrate after the constructor's. One row per table shows that
        // re-running applied nothing again.
        Migrate();

        using var connection = new SqliteConnection($"Data Source={Path.Combine(Config.UserAppDataLocation, "data.bin")}");
        connection.Open();
        using var command = new SqliteCommand("SELECT name FROM sqlite_master WHERE type = 'table' ORDER BY name", connection);
        using var reader = command.ExecuteReader();
        var tables = new List<string>();
        while (reader.Read())
            tables.Add(reader.GetString(0));
        // ORDER BY name uses SQLite's binary collation: 'F' (70) < 'U' (85) < '_' (95), so the
        // history table sorts last.
        Assert.Equal(new[] { "File", "UserPreference", "__EFMigrationsHistory" }, tables);
    }

    [Fact]
    public void MappingConfigurationIsValid()
    {
        // This throws if any destination member is neither mapped nor ignored, for example if the
        // DateCreated or UserId ignores were dropped.
        Get<IMapper>().ConfigurationProvider.AssertConfigurationIsValid();
    }

    [Fact]
    public async Task OpenedFileIsRecordedAndFoundAgainByItsLocalPath()
    {
        var file = new FileViewModel { Id = Guid.NewGuid(), AccountId = _account, EnvironmentId = _environment, Name = "Budget.xlsx", EnvironmentName = "Main" };
        // The mapper turns Location into LocationPath, giving FilesLocation/{Id}.
        await Get<IFileCommandHandler>().AddAsync(Get<IMapper>().Map<CreateFileRequest>(file));

        Assert.Equal(".xlsx", file.Extension);
        Assert.Equal(Path.Combine(Config.FilesLocation, file.Id.ToString(), "Budget.xlsx"), file.FullPath);
        // The name is looked up in a different case, so a match shows the lookup ignores case. The
        // folder is FilesLocation/{Id}.
        var found = await Get<IFileQueryHandler>().GetAsync("BUDGET.xlsx", Path.GetDirectoryName(file.FullPath));
        var viewModel = Get<IMapper>().Map<FileViewModel>(found);
        // FullPath is derived again from Id after the round trip through GetFileResponse. Equal
        // paths therefore show that the Id survived both maps.
        Assert.Equal((file.Id, file.FullPath, "Main"), (viewModel.Id, viewModel.FullPath, viewModel.EnvironmentName));
    }

    [Fact]
    public async Task AddingAFileReplacesTheSameNameWhateverItsCase()
    {
        var commands = Get<IFileCommandHandler>();
        var first = NewFile("Report.docx");
        var second = NewFile("REPORT.DOCX");
        await commands.AddAsync(first);
        await commands.AddAsync(second);
        // This has the same name in another environment, so it is not among the files queried
        // below.
        await commands.AddAsync(NewFile("Report.docx", Guid.NewGuid()));

        var files = await Get<IFileQueryHandler>().GetAllAsync(_account, _environment, _folder, _record);
        // Three adds leave one row, the second's, and the first id is gone. Assert.Single returns
        // that element.
        Assert.Equal(second.Id, Assert.Single(files).Id);
        Assert.Null(await Get<IFileQueryHandler>().GetAsync(first.Id));
    }

    [Fact]
    public async Task StatusChangesAndUnknownIdsAreIgnored()
    {
        var file = NewFile("Deck.pptx");
        await Get<IFileCommandHandler>().AddAsync(file);

        await Get<IFileCommandHandler>().UpdateStatusAsync(file.Id, FileStatus.Pending);
        // An unknown id neither throws nor creates a row.
        await Get<IFileCommandHandler>().UpdateStatusAsync(Guid.NewGuid(), FileStatus.Failed);

        Assert.Equal(FileStatus.Pending, (await Get<IFileQueryHandler>().GetAsync(file.Id)).Status);
    }

    [Fact]
    public async Task FilesOfOneEnvironmentAreListedOldestFirst()
    {
        foreach (var name in new[] { "b.docx", "a.docx", "c.docx" })
            await Get<IFileCommandHandler>().AddAsync(NewFile(name));
        await Get<IFileCommandHandler>().AddAsync(NewFile("other.docx", Guid.NewGuid()));

        var files = await Get<IFileQueryHandler>().GetAllAsync(_account, _environment);
        // The files were added as b, a, c and come back in that order rather than alphabetically,
        // so the list follows creation order. "other.docx" is excluded by its environment.
        Assert.Equal(new[] { "b.docx", "a.docx", "c.docx" }, files.Select(x => x.Name));
    }

    [Fact]
    public async Task OnePreferenceIsKeptPerUser()
    {
        var user = Guid.NewGuid();
        var commands = Get<IUserPreferenceCommandHandler>();
        var queries = Get<IUserPreferenceQueryHandler>();
        await commands.AddAsync(new CreateUserPreferenceRequest { UserId = user, AccountId = Guid.NewGuid(), CurrentEnvironmentId = Guid.NewGuid() });
        // A second add for the same user replaces the first, so the AccountId becomes _account and
        // only one row exists.
        await commands.AddAsync(new CreateUserPreferenceRequest { UserId = user, AccountId = _account, CurrentEnvironmentId = Guid.NewGuid() });
        await commands.UpdateCurrentEnvironment(user, _environment);

        var preference = await queries.GetAsync(user);
        Assert.Equal((user, _account, _environment), (preference.UserId, preference.AccountId, preference.CurrentEnvironmentId));
        // A null filter counts every row in the table.
        Assert.Equal(1, await Get<IGenericRepository<CyteNia.Tools.Sidekick.Models.UserPreference, AppDbContext>>().CountAsync(null));
        Assert.Equal(_environment, await queries.GetCurrentEnvironment(user));
        // An unknown user gives Guid.Empty rather than null or an exception.
        Assert.Equal(Guid.Empty, await queries.GetCurrentEnvironment(Guid.NewGuid()));
    }

    [Fact]
    public void ExtensionsPickTheOfficeApplicationAndSidekickFiles()
    {
        Assert.Equal(ExternalApp.Word, ".docx".GetAppByExtension());
        // Extensions match with or without the dot.
        Assert.Equal(ExternalApp.Excel, "xlsm".GetAppByExtension());
        Assert.Equal(ExternalApp.PowerPoint, ".ppt".GetAppByExtension());
        // Matching is case-sensitive, so ".DOCX" maps to no application.
        Assert.Equal(ExternalApp.None, ".DOCX".GetAppByExtension());
        Assert.True(".xls".IsValidExtension());
        Assert.False(".pdf".IsValidExtension());

        // Only paths under FilesLocation count. A path elsewhere in the same data folder does not.
        Assert.True(Path.Combine(Config.FilesLocation, "id", "a.docx").IsSidekickFile());
        Assert.False(Path.Combine(_data, "a.docx").IsSidekickFile());
    }
}
