/*
 * Returns a random decimal string of exactly length digits, zero-padded: length 4 draws from 0 to
 * 9999, for example "0042".
 */
using System.Security.Cryptography;

namespace BriteRa.Infrastructure.Utilities.Helpers
{
    public static class RandomHelpers
    {
        public static string GenerateRandomNumber(int length)
        {
            string max = string.Empty;

            for (int i = 0; i < length; i++)
            {
                max += "9";
            }

            return RandomNumberGenerator.GetInt32(0, int.Parse(max) + 1).ToString($"D{length}");
        }
    }
}
