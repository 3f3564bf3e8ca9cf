/*
 * Lets a migration run raw SQL scripts embedded as resources in the migration's own assembly. A
 * resource is picked when its name starts with the assembly's simple name, then "Scripts", then
 * the migration class name, and ends in ".sql". The picked scripts are sorted by full resource
 * name and added to the migration one by one.
 */
using Microsoft.EntityFrameworkCore.Migrations;
using System.IO;
using System.Linq;
using System.Reflection;

namespace BriteRa.Services.SqlServer.Extensions;

public static class MigrationExtensions
{
    public static void ReadMigrationScripts(this Migration migration, MigrationBuilder migrationBuilder)
    {
        #region Determine assembly and namespace of the current migration file
        var assembly = Assembly.GetAssembly(migration.GetType());
        // The simple name is the text before the first comma of the full name, so "App,
        // Version=..., Culture=..." gives "App".
        var appName = assembly.FullName?.Split(',')?.FirstOrDefault()?.Trim();
        #endregion

        #region Determine the sub-path where all sql script files of the migration class (viz. selected class migration) part are located
        // The trailing dot in the prefix keeps a class named Init from picking up
        // "App.Scripts.InitData.x.sql". "App.Scripts.Init.001.sql" sorts, and so runs, before
        // "App.Scripts.Init.002.sql".
        var resourceFiles = assembly.GetManifestResourceNames().Where(x => x.EndsWith(".sql") && x.StartsWith($"{appName}.Scripts.{migration.GetType().Name}.")).OrderBy(x => x);
        #endregion

        #region Run all sql script files (all included in the sub-path)
        foreach (var resourceFile in resourceFiles)
        {
            using var stream = assembly.GetManifestResourceStream(resourceFile);
            using var streamReader = new StreamReader(stream);
            var migrationScript = streamReader.ReadToEnd();
            // Passing false for suppressTransaction keeps each script inside the migration's
            // transaction.
            migrationBuilder.Sql(migrationScript, false);
        }
        #endregion
    }
}
