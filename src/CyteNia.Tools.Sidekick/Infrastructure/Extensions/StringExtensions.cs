/*
 * String helpers that map a file extension to the Office application that opens it, and that test
 * whether a path lies under the app's files folder.
 */
using System.IO;

namespace CyteNia.Tools.Sidekick.Infrastructure.Extensions
{
    public static class StringExtensions
    {
        #region PUBLIC METHODS

        public static ExternalApp GetAppByExtension(this string extension)
        {
            // The leading dot is optional, so ".xlsx" and "xlsx" both map to Excel. Matching is
            // case-sensitive, and null or unlisted extensions give None.
            if (extension?.StartsWith(".") == true)
            {
                extension = extension[1..];
            }

            return extension switch
            {
                "doc" => ExternalApp.Word,
                "docx" => ExternalApp.Word,
                "xls" => ExternalApp.Excel,
                "xlsx" => ExternalApp.Excel,
                "xlsm" => ExternalApp.Excel,
                "ppt" => ExternalApp.PowerPoint,
                "pptx" => ExternalApp.PowerPoint,
                _ => ExternalApp.None
            };
        }

        public static bool IsValidExtension(this string extension)
        {
            // Valid means one of the Word, Excel or PowerPoint extensions listed above.
            return extension.GetAppByExtension() != ExternalApp.None;
        }

        public static bool IsSidekickFile(this string filePath)
        {
            // Only the file's parent directory is compared, as a case-insensitive prefix match
            // against Config.FilesLocation, so files in subfolders also count.
            var directory = Directory.GetParent(filePath);
            return directory.FullName.StartsWith(Config.FilesLocation, System.StringComparison.InvariantCultureIgnoreCase);
        }

        #endregion
    }
}
