// Stand-in for Microsoft.Identity.Client.Desktop, which is not served here. The Windows embedded browser
// that it adds to MSAL's interactive sign-in is not rebuilt: the builder is handed back unchanged.
namespace Microsoft.Identity.Client.Desktop
{
    public static class DesktopExtensions
    {
        public static PublicClientApplicationBuilder WithWindowsEmbeddedBrowserSupport(this PublicClientApplicationBuilder builder)
        {
            return builder;
        }
    }
}
