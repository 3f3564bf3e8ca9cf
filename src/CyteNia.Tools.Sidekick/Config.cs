/*
 * Collects the application's static paths, identifiers and settings lookups. Paths are recomputed
 * on each access from special folders and the executing assembly's name. The nested AppSettings
 * class reads values lazily from the Configuration of the running App, so it works only after the
 * App constructor has assigned it.
 */
using System;
using System.IO;
using System.Reflection;
using System.Windows;

namespace CyteNia.Tools.Sidekick
{
    public static class Config
    {
        #region Fields
        /// <summary>
        /// Read once when the class is first used; it is shared by the data paths and AssetsPath.
        /// </summary>
        private static string assemblyName = Assembly.GetExecutingAssembly().GetName().Name;
        /// <summary>
        /// Both app data roots end in this relative path, e.g.
        /// LocalApplicationData\VelroTia\&lt;assembly name&gt;.
        /// </summary>
        private static string cyteniaPath = @"VelroTia\" + assemblyName;

        public static string Version => Assembly.GetExecutingAssembly().GetName().Version.ToString();
        public static string UserAppDataLocation => Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), cyteniaPath);
        public static string CommonAppDataLocation => Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), cyteniaPath);
        /// <summary>
        /// Per-user folder for files, created at startup alongside the two data roots.
        /// </summary>
        public static string FilesLocation => Path.Combine(UserAppDataLocation, "files");
        /// <summary>
        /// {0} is replaced with the Windows user name in App.OnStartup.
        /// </summary>
        public static string MutexSuffixName = @"{0}/A2FF295A-A3DD-4FE2-89E1-3C45729F2E0C"; //toegevoegd om een mutex te gebruiken van Windows en op die manier kan er maar 1 instance tegelijk actief zijn
        public static string CyteniaCloudProtocol = @"edicloud://";
        /// <summary>
        /// Pack URI pointing at the Assets folder among this assembly's resources.
        /// </summary>
        public static string AssetsPath = $@"pack://application:,,,/{assemblyName};component/Assets";
        #endregion

        #region Statics

        #endregion

        #region Appsettings

        public static class AppSettings
        {
            #region Properties

            public static string AzureAd_ClientId => GetSettingValue("AzureAd:ClientId");
            public static string AzureAd_Instance => GetSettingValue("AzureAd:Instance");
            public static string AzureAd_Domain => GetSettingValue("AzureAd:Domain");
            public static string AzureAd_Scope => GetSettingValue("AzureAd:Scope");
            public static string AzureAd_SignUpSignInPolicyId => GetSettingValue("AzureAd:SignUpSignInPolicyId");
            public static string AzureAd_RedirectUri => GetSettingValue("AzureAd:RedirectUri");

            public static string AzureAd_Authority => AzureAd_Instance + "/tfp/" + AzureAd_Domain + "/";
            public static string AzureAd_AuthoritySignUpSignIn => AzureAd_Authority + AzureAd_SignUpSignInPolicyId;


            public static string CyteniaApiGatewayUrl => GetSettingValue("CyteniaApiGatewayUrl");


            public static string ElmahIO_ApiKey => GetSettingValue("ElmahIO:ApiKey");
            public static string ElmahIO_LogId => GetSettingValue("ElmahIO:LogID");

            public static string SyncfusionLicense { get => GetSettingValue("SyncfusionLicense"); }

            #endregion

            #region Methods

            private static string GetSettingValue(string key)
            {
                // Keys are prefixed with "Settings:", so "AzureAd:ClientId" reads
                // Settings:AzureAd:ClientId; a missing key yields a null Value.
                return (Application.Current as App).Configuration.GetSection("Settings:" + key)?.Value;
            }

            #endregion
        }

        #endregion
    }
}
