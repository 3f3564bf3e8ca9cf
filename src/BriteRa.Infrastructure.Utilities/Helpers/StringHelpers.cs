/*
 * Formats a byte count in binary units up to TB with at most two decimals: 1536 gives "1.5 KB",
 * and 0 gives "0 B".
 */
using System;

namespace BriteRa.Infrastructure.Utilities.Helpers
{
    public class StringHelpers
    {
        public static string GetFileSizeString(long len)
        {
            string[] sizes = { "B", "KB", "MB", "GB", "TB" };
            double size = len;
            int order = 0;
            while (size >= 1024 && order < sizes.Length - 1)
            {
                order++;
                size = size / 1024;
            }

            return String.Format("{0:0.##} {1}", size, sizes[order]);
        }
    }
}
