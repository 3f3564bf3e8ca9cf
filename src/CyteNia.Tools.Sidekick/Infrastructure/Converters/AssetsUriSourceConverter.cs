/*
 * WPF value converter that builds an asset path by joining Config.AssetsPath, a slash and the file
 * name passed as the converter parameter. The bound value is ignored.
 */
using System;
using System.Globalization;
using System.Windows.Data;

namespace CyteNia.Tools.Sidekick.Infrastructure.Converters
{
    public class AssetsUriSourceConverter : IValueConverter
    {
        #region PUBLIC METHODS

        /// <summary>
        /// Lets code outside XAML reuse the converter by passing the file name as the parameter, as
        /// FileIconConverter does.
        /// </summary>
        internal static object InternalConvert(string fileName)
        {
            var converter = new AssetsUriSourceConverter();
            return converter.Convert(null, null, fileName, null);
        }

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var fileName = parameter as string;
            // A null or non-string parameter becomes an empty string, giving the asset folder
            // followed by a trailing slash.
            return Config.AssetsPath + "/" + fileName;
        }

        /// <summary>
        /// One-way only; there is no path back to a source value.
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return null;
        }

        #endregion
    }
}
