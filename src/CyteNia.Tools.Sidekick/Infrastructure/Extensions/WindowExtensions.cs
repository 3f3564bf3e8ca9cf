/*
 * Switches a window between the wait and arrow cursors through the window's Dispatcher, so it can
 * be called from any thread. Invoke blocks until the change is applied.
 */
using static System.Windows.Input.Cursors;

namespace CyteNia.Tools.Sidekick.Infrastructure.Extensions
{
    public static class WindowExtensions
    {
        #region PUBLIC METHODS

        public static void ShowWaitCursor(this System.Windows.Window window, bool show = true)
        {
            window.Dispatcher.Invoke(() =>
            {
                window.Cursor = show ? Wait : Arrow;
            });
        }

        #endregion
    }
}
