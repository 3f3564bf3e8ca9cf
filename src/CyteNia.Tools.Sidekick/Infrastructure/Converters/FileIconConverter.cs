/*
 * Value converter that picks an icon asset for a FileViewModel from its extension, then turns it
 * into a full asset path through AssetsUriSourceConverter.
 */
using CyteNia.Tools.Sidekick.ViewModels;
using System;
using System.Globalization;
using System.Windows.Data;

namespace CyteNia.Tools.Sidekick.Infrastructure.Converters
{
    public class FileIconConverter : IValueConverter
    {
        #region PUBLIC METHODS

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Any other bound value, including null, yields null rather than a default icon.
            if (value is not FileViewModel file)
                return null;

            // Matching is exact and case-sensitive, so ".DOCX" or "docx" without a dot falls
            // through to file.png. .doc shares the .docx icon and .xlsm the .xlsx icon.
            var iconFileName = file.Extension switch
            {
                ".doc" => "docx_64.svg",
                ".docx" => "docx_64.svg",
                ".xls" => "xls_64.svg",
                ".xlsx" => "xlsx_64.svg",
                ".xlsm" => "xlsx_64.svg",
                ".ppt" => "ppt_64.svg",
                ".pptx" => "pptx_64.svg",
                _ => "file.png"
            };
            return AssetsUriSourceConverter.InternalConvert(iconFileName);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return null;
        }

        #endregion
    }
}
