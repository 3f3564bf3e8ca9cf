/*
 * Builds the machine-wide data folder path, CommonApplicationData\VelroTia\Cytenia Sidekick, and
 * exposes the updater's settings as static properties. Each property reads Program.Configuration
 * afresh on every access, so the configuration must be built before any of them is read.
 */
using System;
using System.IO;

namespace CyteNia.Tools.Sidekick.Updater;

public class Config
{
    private static string cyteniaPath = $@"VelroTia\{GetSidekickName()}";

    private static string GetSidekickName()
    {
        return "Cytenia Sidekick";
    }

    public static string CommonAppDataLocation => Path.Combine(
        Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), cyteniaPath);

    #region Settings

    public static class AppSettings
    {
        private static string GetSettingValue(string key)
        {
            // Keys are nested under the Settings section, e.g. "ElmahIO:LogID" reads
            // "Settings:ElmahIO:LogID"; a key absent from the configuration yields null.
            return Program.Configuration.GetSection($"Settings:{key}")?.Value;
        }

        public static string CyteniaApiGatewayUrl => GetSettingValue("CyteniaApiGatewayUrl");

        public static string CyteniaServices_ClientId => GetSettingValue("CyteniaServicesAuth:ClientId");

        public static string CyteniaServices_ClientSecret => GetSettingValue("CyteniaServicesAuth:ClientSecret");

        public static string CyteniaServices_Authority => GetSettingValue("CyteniaServicesAuth:Authority");

        public static string CyteniaServices_Scope => GetSettingValue("CyteniaServicesAuth:Scope");

        #region ElmahIO

        public static string ElmahIO_ApiKey => GetSettingValue("ElmahIO:ApiKey");

        public static string ElmahIO_LogId => GetSettingValue("ElmahIO:LogID");

        #endregion
    }

    #endregion
}
