/*
 * Reports exceptions to elmah.io, tagged with the signed-in user's email and the app version, and
 * can show the exception's message in a dialog. It also appends timestamped lines to a text file
 * beside the executable. Errors raised while logging are swallowed. A failed file write is itself
 * reported to elmah.io.
 */
using Elmah.Io.Client;
using System;
using System.IO;
using System.Reflection;
using System.Windows;

namespace CyteNia.Tools.Sidekick.Infrastructure.Helpers
{
    public static class LogHelper
    {
        #region PRIVATE VARIABLES

        static IElmahioAPI _logger;

        #endregion

        #region PUBLIC METHODS

        /// <summary>
        /// async void, so callers can neither await it nor observe its errors. With showMessage
        /// set, the dialog appears only after the email lookup and the report have finished or
        /// failed.
        /// </summary>
        public static async void LogElmah(this Exception exception, bool showMessage = false)
        {
            // Read before the try block so the dialog can still show the message if reporting
            // fails.
            var message = exception.Message;

            try
            {
                // The client is created on first use and then reused.
                _logger ??= ElmahioAPI.Create(Config.AppSettings.ElmahIO_ApiKey);

                // The email lookup goes through AuthenticationHelper. If that throws, for example
                // before the helper is initialized, the report is skipped but the dialog still
                // shows.
                var userEmail = await AuthenticationHelper.GetUserEmailAsync();
                var baseException = exception.GetBaseException();
                _logger.Messages.Create(Config.AppSettings.ElmahIO_LogId, new()
                {
                    DateTime = DateTime.UtcNow,
                    Detail = exception?.ToString(),
                    Type = baseException?.GetType().FullName,
                    Title = baseException?.Message ?? "An error occurred",
                    Data = exception?.ToDataList(),
                    Severity = "Error",
                    Source = baseException?.Source,
                    User = userEmail,
                    Application = "Cytenia Sidekick",
                    Version = Config.Version
                });
            }
            catch
            {

            }
            finally
            {
                // Show an error message to the user if necessary
                if (showMessage)
                {
                    MessageBox.Show(message, "Error", MessageBoxButton.OK, MessageBoxImage.Error);
                }
            }
        }

        public static void LogTextFile(string fileName, string message)
        {
            try
            {
                // Each entry is followed by a blank line, and its timestamp uses a 12-hour clock
                // with AM/PM.
                File.AppendAllText(
                    Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), fileName),
                    $"[{DateTime.Now:yyyy-MM-dd hh:mm:ss tt}] - {message}{Environment.NewLine}{Environment.NewLine}");
            }
            catch (Exception ex)
            {
                // LogElmah never writes to a text file, so this fallback cannot loop back here.
                LogElmah(ex);
            }
        }

        #endregion
    }
}
