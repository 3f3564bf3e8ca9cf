/*
 * Turns a FileViewModel's status and environment name into a one-line status description for
 * display. Any other bound value gives null.
 */
using CyteNia.Tools.Sidekick.ViewModels;
using System;
using System.Globalization;
using System.Windows.Data;

namespace CyteNia.Tools.Sidekick.Infrastructure.Converters
{
    public class FileStatusDescriptionConverter : IValueConverter
    {
        #region PUBLIC METHODS

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value is not FileViewModel file)
                return null;

            var environment = file.EnvironmentName;

            // The Failed text is stamped with the local time at conversion, not the time of the
            // failure. The "/" in the format is replaced by the current culture's date separator.
            // Statuses without a case here show "Unknown".
            return file.Status switch
            {
                FileStatus.Downloading => $"Downloading from {environment}",
                FileStatus.Opened => $"Open from {environment}",
                FileStatus.Uploading => $"Uploading to {environment}",
                FileStatus.Failed => $"Failed to Upload to {environment} - {DateTime.Now.ToString("MM/dd/yyyy, hh:mm tt")}",
                FileStatus.Pending => $"Pending to Upload to {environment}",
                _ => "Unknown",
            };
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return null;
        }

        #endregion
    }
}
