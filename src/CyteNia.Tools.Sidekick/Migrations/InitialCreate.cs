/*
 * This is the EF Core migration for AppDbContext. When Database.Migrate applies it, its id is
 * written to the migrations history, so a later Migrate call skips it.
 */
using BriteRa.Services.SqlServer.Extensions;
using CyteNia.Tools.Sidekick.Context;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;

namespace CyteNia.Tools.Sidekick.Migrations
{
    /// <summary>
    /// Creates the local store from the embedded scripts Scripts\InitialCreate.*.sql.
    /// </summary>
    [DbContext(typeof(AppDbContext))]
    [Migration("20240601000000_InitialCreate")]
    public class InitialCreate : Migration
    {
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            this.ReadMigrationScripts(migrationBuilder);
        }
    }
}
