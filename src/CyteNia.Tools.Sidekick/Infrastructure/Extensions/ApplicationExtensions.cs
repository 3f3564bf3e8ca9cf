/*
 * Casts the running WPF Application to the app's own App type, giving null if the instance is a
 * different Application subclass.
 */
using System.Windows;

namespace CyteNia.Tools.Sidekick.Infrastructure.Extensions
{
    public static class ApplicationExtensions
    {
        #region PUBLIC METHODS

        public static App GetApp(this Application app)
        {
            return app as App;
        }

        #endregion
    }
}
