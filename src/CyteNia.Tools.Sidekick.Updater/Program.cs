/*
 * Starts the updater. It reads command-line flags, loads settings from an embedded JSON resource
 * and makes sure the common app-data folder exists. It then hooks a handler for unhandled
 * UI-thread exceptions and runs the main form resolved from a service container. The form later
 * reads ForceUpdate to skip confirmation dialogs and CurrentVersion to use a supplied installed
 * version.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using CyteNia.Tools.Sidekick.Updater.Infrastructure.Helpers;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Flurl.Http;
using Newtonsoft.Json.Serialization;
using Newtonsoft.Json;
using Flurl.Http.Configuration;

namespace CyteNia.Tools.Sidekick.Updater;

internal static class Program
{
    public static IConfiguration Configuration;
    public static bool ForceUpdate { get; private set; }
    public static string CurrentVersion { get; private set; }

    /// <summary>
    ///  The main entry point for the application.
    /// </summary>
    [STAThread]
    static void Main(string[] args)
    {
        if (args.Length > 0)
        {
            // Matches the whole argument, ignoring case, so FORCEUPDATE works and --forceupdate
            // does not.
            ForceUpdate = args.Any(x => x.Equals("forceupdate", StringComparison.InvariantCultureIgnoreCase));

            if (args.Any(x => x.StartsWith("sidekickversion:", StringComparison.InvariantCultureIgnoreCase)))
                CurrentVersion = args.FirstOrDefault(x => x.StartsWith("sidekickversion:", StringComparison.InvariantCultureIgnoreCase))
                    ?.Split(':')
                    ?.LastOrDefault();
        }

        var env = "Production";

        //Load appsettings.json (Embedded)
        var fileName = $"CyteNia.Tools.Sidekick.Updater.appsettings.{env}.json";

        var builder = new ConfigurationBuilder();

        //Setup main configuration builder
        builder.AddJsonStream(typeof(Program).Assembly.GetManifestResourceStream(fileName)); //Embedded

        // Created up front because the form lists and writes installers in this folder.
        if (!Directory.Exists(Config.CommonAppDataLocation))
            Directory.CreateDirectory(Config.CommonAppDataLocation);

        // Unhandled exceptions on the UI thread are logged, without a dialog.
        Application.ThreadException += Application_ThreadException;

        // To customize application configuration such as set high DPI settings
        // or default font, see https://aka.ms/applicationconfiguration.
        ApplicationConfiguration.Initialize();

        //Build main configuration
        Configuration = builder.Build();

        // Create a service container for dependency injection
        var services = new ServiceCollection();
        services.AddSingleton(_ => Configuration);

        services.AddAutoMapper(typeof(Program));

        // Register the main form
        services.AddSingleton<MainForm>();

        // The form comes from the container; as a singleton it is created once, here.
        var serviceProvider = services.BuildServiceProvider();
        var mainForm = serviceProvider.GetRequiredService<MainForm>();

        Application.Run(mainForm);
    }

    private static void Application_ThreadException(object sender, ThreadExceptionEventArgs e)
    {
        e.Exception.LogElmah();
    }
}
