using System.Security.Cryptography;

namespace CyteNia.Tools.Sidekick.Infrastructure.Helpers
{
    /// <summary>
    /// DPAPI wrapper; output is bound to the Windows user profile, so a cache file copied to
    /// another user or machine cannot be read.
    /// </summary>
    public static class EncryptionHelper
    {
        #region PUBLIC METHODS

        // Only the current user can decrypt the data.
        public static byte[] Encrypt(byte[] bytes)
        {
            return ProtectedData.Protect(bytes, null, DataProtectionScope.CurrentUser);
        }

        // Only the current user can decrypt the data.
        public static byte[] Decrypt(byte[] bytes)
        {
            return ProtectedData.Unprotect(bytes, null, DataProtectionScope.CurrentUser);
        }

        #endregion
    }
}
