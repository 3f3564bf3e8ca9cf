/*
 * Maps a file view model's status to a brush from application resources for its status dot;
 * conversion runs one way only.
 */
using CyteNia.Tools.Sidekick.ViewModels;
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace CyteNia.Tools.Sidekick.Infrastructure.Converters
{
    /// <summary>
    /// Picks the status dot brush from application resources.
    /// </summary>
    public class StatusEllipseColorConverter : IValueConverter
    {
        #region PUBLIC METHODS

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Null or any value other than a FileViewModel gives null, so no brush is applied.
            if (value is not FileViewModel file)
                return null;

            // Statuses other than the three named ones, including any added later, fall through to
            // the blue brush.
            var resourceKey = file.Status switch
            {
                FileStatus.Uploading => "PositivePrimaryBrush",
                FileStatus.Failed => "NegativeTertiaryBrush",
                FileStatus.Pending => "SemanticOrangeBrush",
                _ => "SemanticBlueBrush"
            };
            // Returns null if the resource key is absent, leaving the dot unpainted.
            return Application.Current.Resources[resourceKey];
        }

        /// <summary>
        /// The brush cannot be mapped back to a status, so this returns null.
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return null;
        }

        #endregion
    }
}
