// Stand-in for Syncfusion.Licensing, which is not served here. It accepts no key: nothing is ever
// registered as licensed.
namespace Syncfusion.Licensing
{
    public static class SyncfusionLicenseProvider
    {
        public static void RegisterLicense(string licenseKey)
        {
        }
    }
}
