/*
 * Persists the MSAL user token cache to a file in the user's app-data folder, encrypted with DPAPI
 * for the current Windows user. Bind attaches two callbacks. Before each cache access, the file is
 * read, decrypted and loaded. After an access that changed the cache, the cache is serialized,
 * encrypted and written back.
 */
using Microsoft.Identity.Client;
using System.IO;

namespace CyteNia.Tools.Sidekick.Infrastructure.Helpers
{
    public class TokenCacheHelper
    {
        #region PRIVATE VARIABLES

        static string CacheFileName = "cache.bin";
        /// <summary>
        /// Serializes cache file reads and writes across threads, within this process only.
        /// </summary>
        static readonly object FileLock = new();

        #endregion

        #region PUBLIC VARIABLES

        /// <summary>
        /// CacheFileName is declared above, so static initialization sets it before this path is
        /// built.
        /// </summary>
        public static readonly string CacheFilePath = Path.Combine(Config.UserAppDataLocation, CacheFileName);

        #endregion

        #region PUBLIC METHODS

        public static void BeforeAccessNotification(TokenCacheNotificationArgs args)
        {
            lock (FileLock)
            {
                // When no file exists yet, as on first run, null is passed instead of cache data.
                args.TokenCache.DeserializeMsalV3(File.Exists(CacheFilePath)
                        ? EncryptionHelper.Decrypt(File.ReadAllBytes(CacheFilePath))
                        : null);
            }
        }

        public static void AfterAccessNotification(TokenCacheNotificationArgs args)
        {
            // Skips the write when an access only read the cache.
            if (args.HasStateChanged)
            {
                lock (FileLock)
                {
                    File.WriteAllBytes(CacheFilePath, EncryptionHelper.Encrypt(args.TokenCache.SerializeMsalV3()));
                }
            }
        }

        internal static void Bind(ITokenCache tokenCache)
        {
            tokenCache.SetBeforeAccess(BeforeAccessNotification);
            tokenCache.SetAfterAccess(AfterAccessNotification);
        }

        #endregion
    }
}
