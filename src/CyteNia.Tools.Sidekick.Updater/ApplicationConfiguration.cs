using System.Windows.Forms;

namespace CyteNia.Tools.Sidekick.Updater;

/// <summary>
/// The start-up settings the WinForms template generates on newer frameworks, which net48 lacks.
/// </summary>
internal static class ApplicationConfiguration
{
    public static void Initialize()
    {
        Application.EnableVisualStyles();
        Application.SetCompatibleTextRenderingDefault(false);
    }
}
