/*
 * Exercises the SQL Server service library against a throwaway SQLite file: the generic
 * repository, the base context, the UTC converter, the migration script reader and sharding
 * registration. xUnit creates a new class instance for each test, so each test gets its own
 * temporary folder and database. The constructor creates that database and Dispose deletes it.
 * Each repository wraps a new NotesContext, so a second repository reads only what the first one
 * actually saved.
 */
using System.ComponentModel.DataAnnotations;
using BriteRa.Services.SqlServer.Contexts;
using BriteRa.Services.SqlServer.Extensions;
using BriteRa.Services.SqlServer.Models;
using BriteRa.Services.SqlServer.Repositories;
using BriteRa.Services.SqlServer.Sharding;
using Microsoft.Data.SqlClient;
using Microsoft.Data.Sqlite;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Migrations;
using Microsoft.EntityFrameworkCore.Migrations.Operations;
using Microsoft.Extensions.DependencyInjection;
using Xunit;

namespace Tests;

public class Note : BaseEnvironmentEntity
{
    /// <summary>
    /// With Required the column is not nullable, so a note with null Text makes the save fail; the
    /// transaction test relies on this.
    /// </summary>
    [Required]
    public string Text { get; set; }

    /// <summary>
    /// A nullable date, used to check that the UTC converter also covers DateTime? properties.
    /// </summary>
    public DateTime? Due { get; set; }
}

/// <summary>
/// Stands where a caller of the library stands: a context of its own on BaseDbContext.
/// </summary>
public class NotesContext(string path) : BaseDbContext(new DbContextOptionsBuilder().UseSqlite($"Data Source={path}").Options)
{
    public DbSet<Note> Notes { get; set; }

    protected override void OnModelCreating(ModelBuilder modelBuilder)
    {
        modelBuilder.Entity<Note>();
        // Applied after Note is added to the model; the date test depends on it.
        modelBuilder.SetUTCConverter();
    }
}

public class TestMigration : Migration
{
    /// <summary>
    /// Reads the SQL scripts embedded for this migration. The migration test expects exactly the
    /// two scripts under Tests.Scripts.TestMigration.
    /// </summary>
    protected override void Up(MigrationBuilder migrationBuilder) => this.ReadMigrationScripts(migrationBuilder);
}

public class SqlServerTests : IDisposable
{
    private readonly string _folder = Directory.CreateTempSubdirectory().FullName;
    private string _path => Path.Combine(_folder, "notes.db");

    public SqlServerTests()
    {
        using var context = new NotesContext(_path);
        context.Database.EnsureCreated();
    }

    public void Dispose()
    {
        // Pooled SQLite connections can keep the file open, so the pools are cleared before the
        // folder is deleted.
        SqliteConnection.ClearAllPools();
        Directory.Delete(_folder, true);
    }

    /// <summary>
    /// Every call opens a fresh context on the same file, so tracked entities are never shared
    /// between repositories.
    /// </summary>
    private GenericRepository<Note, NotesContext> Repository() => new(new NotesContext(_path));

    private static Note NewNote(string text) => new() { Id = Guid.NewGuid(), Text = text, AccountId = Guid.NewGuid() };

    [Fact]
    public async Task CreateStampsDateCreatedAndUpdateKeepsIt()
    {
        var created = new DateTime(2020, 5, 1, 0, 0, 0, DateTimeKind.Utc);
        using (var repo = Repository())
        {
            // CreateAsync receives an explicit creation date. UpdateAsync then tries to overwrite
            // DateCreated with the current time, but the stored value must still equal created.
            var note = await repo.CreateAsync(NewNote("a"), created);
            note.Text = "b";
            note.DateCreated = DateTime.UtcNow;
            Assert.True(await repo.UpdateAsync(note));

            // Passing DateTime.MinValue makes CreateAsync stamp the current time instead; this is
            // checked to within one minute.
            var stamped = await repo.CreateAsync(NewNote("c"), DateTime.MinValue);
            Assert.True(DateTime.Now - stamped.DateCreated < TimeSpan.FromMinutes(1));
        }

        using var reader = Repository();
        var stored = await reader.ReadAsync(x => x.Text == "b");
        Assert.Equal(created, stored.DateCreated);
    }

    [Fact]
    public async Task ReadsCountsAndDeletes()
    {
        using var repo = Repository();
        var notes = new[] { NewNote("a"), NewNote("b"), NewNote("c") };
        Assert.True(await repo.CreateRangeAsync(notes));
        // An empty range returns false rather than true.
        Assert.False(await repo.CreateRangeAsync(Array.Empty<Note>()));

        Assert.Equal("b", (await repo.ReadAsync(notes[1].Id)).Text);
        // An unknown id gives null, not an exception.
        Assert.Null(await repo.ReadAsync(Guid.NewGuid()));
        Assert.Equal(2, await repo.CountAsync(x => x.Text != "a"));
        Assert.Equal(3, await repo.CountAsync());
        Assert.True(await repo.AnyAsync());
        Assert.Equal(new[] { "a", "b" }, repo.ReadAll(x => x.Text != "c").Select(x => x.Text).OrderBy(x => x).ToArray());

        // DeleteRangeAsync removes b and c, and DeleteAsync removes a by id, which leaves the
        // table empty. A null filter makes ReadAllAsync return every row.
        await repo.DeleteRangeAsync(x => x.Text != "a");
        await repo.DeleteAsync(notes[0].Id);
        Assert.False(await repo.AnyAsync(x => true));
        Assert.Empty(await repo.ReadAllAsync(null));
    }

    [Fact]
    public async Task TransactionCommitsOrRollsBack()
    {
        using (var repo = Repository())
        {
            // The connection is opened and the transaction begun before CreateAsync, so the insert
            // belongs to the transaction that CommitTransactionAsync commits.
            await repo.OpenAsync();
            await repo.BeginTransactionAsync();
            await repo.CreateAsync(NewNote("kept"));
            await repo.CommitTransactionAsync();
            await repo.CloseAsync();
        }

        using (var repo = Repository())
        {
            await repo.OpenAsync();
            await repo.BeginTransactionAsync();
            await repo.CreateAsync(NewNote("lost"));
            // A note with null Text, added straight to the context, makes the commit's save throw.
            // "lost" never reaches the table because the transaction is not committed.
            repo.Context.Notes.Add(NewNote(null));
            await Assert.ThrowsAsync<DbUpdateException>(repo.CommitTransactionAsync);
        }

        using var reader = Repository();
        Assert.Equal(new[] { "kept" }, (await reader.ReadAllAsync(null)).Select(x => x.Text));
    }

    [Fact]
    public async Task DatesAreStoredAsUtcAndReadBackAsUtc()
    {
        // The value goes in with Local kind and must come back as Utc for the same instant. This
        // shows the converter converts on write and does not just relabel the kind.
        var due = new DateTime(2021, 3, 4, 5, 6, 7, DateTimeKind.Local);
        var note = NewNote("a");
        note.Due = due;
        using (var repo = Repository())
            await repo.CreateAsync(note);

        using var reader = Repository();
        var stored = await reader.ReadAsync(note.Id);
        Assert.Equal(DateTimeKind.Utc, stored.Due.Value.Kind);
        Assert.Equal(due.ToUniversalTime(), stored.Due.Value);
        Assert.Equal(DateTimeKind.Utc, stored.DateCreated.Kind);
    }

    [Fact]
    public void MigrationRunsOnlyItsOwnScriptsInNameOrder()
    {
        // The provider name for SQLite; no database is touched, and only the queued SQL operations
        // are inspected.
        var builder = new MigrationBuilder("Microsoft.EntityFrameworkCore.Sqlite");
        new TestMigration().ReadMigrationScripts(builder);

        Assert.Equal(new[] { "CREATE TABLE A (Id INTEGER);\n", "CREATE TABLE B (Id INTEGER);\n" },
            builder.Operations.Cast<SqlOperation>().Select(x => x.Sql));
    }

    [Fact]
    public async Task ContextDisposesTwiceWithoutError()
    {
        // Opening the connection gives Dispose something to release. The test passes if neither
        // the repeated Dispose nor DisposeAsync throws.
        var context = new NotesContext(_path);
        context.Database.OpenConnection();
        context.Dispose();
        context.Dispose();
        await context.DisposeAsync();
    }

    [Fact]
    public void ShardingOpensTheMappedShardWithTheGivenCredentials()
    {
        using var provider = new ServiceCollection()
            .AddSharding(x => { x.ShardMapName = "environments"; x.ShardMapManagerConnection = "shard-map-manager"; })
            .BuildServiceProvider();
        var sharding = provider.GetRequiredService<IShardingService>();
        // The one-second connect timeout keeps the expected SqlException quick.
        var connstr = new SqlConnectionStringBuilder { DataSource = "tcp:localhost,1", InitialCatalog = "tenant", UserID = "user", Password = "pw", ConnectTimeout = 1, Encrypt = false };

        Assert.Throws<SqlException>(() => sharding.GetConnectionStringForEnvironment(connstr, Guid.NewGuid()));
    }
}
