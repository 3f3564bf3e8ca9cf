/*
 * Builds a configuration from one JSON file, resolved against the process's current working
 * directory rather than the application's base directory.
 */
using Microsoft.Extensions.Configuration;

using System.IO;

namespace BriteRa.Infrastructure.Utilities.Extensions
{
    public static class ConfigurationBuilderExtensions
    {
        public static IConfiguration BuildLocalSettingsJson(this ConfigurationBuilder optionsBuilder, string jsonFileName, bool optional = false, bool reloadOnChange = false)
        {
            return optionsBuilder.SetBasePath(Directory.GetCurrentDirectory())
                           .AddJsonFile(jsonFileName, optional: optional, reloadOnChange: reloadOnChange)
                           .Build();
        }
    }
}
