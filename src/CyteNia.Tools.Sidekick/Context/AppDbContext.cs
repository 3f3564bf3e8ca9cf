/*
 * Entity Framework context that keeps File and UserPreference rows in a SQLite database file named
 * data.bin, placed in the app-data folder given by Config.UserAppDataLocation. InitDbFile creates
 * a zero-length file at that path if none exists. OnConfiguring points SQLite at the same path, so
 * both use one database file.
 */
using CyteNia.Tools.Sidekick.Models;
using BriteRa.Services.SqlServer.Contexts;
using Microsoft.EntityFrameworkCore;
using System.IO;

namespace CyteNia.Tools.Sidekick.Context
{
    public class AppDbContext : BaseDbContext
    {
        public DbSet<Models.File> File { get; set; }
        public DbSet<UserPreference> UserPreference { get; set; }
        public string DbName
        {
            get
            {
                return "data.bin";
            }
        }

        public string DbPath
        {
            get
            {
                return Path.Combine(Config.UserAppDataLocation, DbName);
            }
        }

        public AppDbContext() : base()
        {
        }

        public void InitDbFile()
        {
            if (!System.IO.File.Exists(DbPath))
            {
                System.IO.File.WriteAllBytes(DbPath, []);
            }
        }

        protected override void OnConfiguring(DbContextOptionsBuilder options)
        {
            // Options the caller has already configured take precedence over the SQLite path, and
            // the base configuration runs afterwards in either case.
            if (!options.IsConfigured)
            {
                options.UseSqlite($"Data Source={DbPath}");
            }

            base.OnConfiguring(options);
        }

        protected override void OnModelCreating(ModelBuilder modelBuilder)
        {
            modelBuilder.UseCollation("SQL_Latin1_General_CP1_CS_AS");
            base.OnModelCreating(modelBuilder);
        }
    }
}
