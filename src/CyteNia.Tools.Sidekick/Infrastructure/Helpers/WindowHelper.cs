using System.Windows;
using System.Windows.Forms;
using System.Windows.Media;

namespace CyteNia.Tools.Sidekick.Infrastructure.Helpers
{
    public static class WindowHelper
    {
        #region PUBLIC METHODS

        /// <summary>
        /// Places the window centred above the cursor, as for a tray click near the taskbar.
        /// </summary>
        public static void SetPositionFromMouse(Window window)
        {
            // The cursor is in physical pixels; the window and screen sizes are in
            // device-independent units, so the position is scaled to them.
            var position = Control.MousePosition;
            var dpi = VisualTreeHelper.GetDpi(window);

            var screenHeight = SystemParameters.WorkArea.Height;
            var screenWidth = SystemParameters.PrimaryScreenWidth;
            double left = position.X / dpi.DpiScaleX;
            double top = position.Y / dpi.DpiScaleY;

            // Only works for 2 screens
            if (left > screenWidth)
            {
                left = screenWidth - window.Width;
                top = screenHeight;
            }

            // Example: cursor at 1000 and window width 300 gives Left 850; Top lands 30 pixels
            // above the cursor.
            window.Left = left - window.Width / 2;
            window.Top = top - window.Height - 30;
        }

        #endregion
    }
}
