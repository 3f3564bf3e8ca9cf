/*
 * Sends exceptions to an Elmah.io log as error entries and can also show the exception's message
 * to the user in a dialog. It is an extension method, so callers write ex.LogElmah().
 */
using System;
using Elmah.Io.Client;
using System.Windows.Forms;

namespace CyteNia.Tools.Sidekick.Updater.Infrastructure.Helpers;

public static class LogHelper
{
    /// <summary>
    /// Created on first use and then reused by later calls.
    /// </summary>
    private static IElmahioAPI _logger;

    public static void LogElmah(this Exception exception, bool showMessage = false)
    {
        // Captured before the try so the dialog in finally can show it even when logging fails.
        // This is the outer exception's message, while the logged title uses the innermost
        // exception.
        var message = exception.Message;

        try
        {
            if (_logger == null)
                _logger = ElmahioAPI.Create(Config.AppSettings.ElmahIO_ApiKey);

            var baseException = exception.GetBaseException();

            _logger.Messages.Create(Config.AppSettings.ElmahIO_LogId, new CreateMessage
            {
                DateTime = DateTime.UtcNow,
                Detail = exception?.ToString(),
                Type = baseException?.GetType().FullName,
                Title = baseException?.Message ?? "An error occurred",
                Data = exception?.ToDataList(),
                Severity = "Error",
                Source = baseException?.Source,
                Application = "Cytenia Sidekick Updater"
            });
        }
        catch
        {
            /* ignored */
        }
        finally
        {
            // Runs whether or not logging succeeded, because any failure while logging is
            // swallowed above.
            if (showMessage)
                MessageBox.Show(message, "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
        }
    }
}
