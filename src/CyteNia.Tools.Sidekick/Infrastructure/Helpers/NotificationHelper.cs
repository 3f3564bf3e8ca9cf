/*
 * Owns a single tray icon for the app. Initialize sets its tooltip, left-click handler and Exit
 * menu, then loads the icon image. ShowNotification reuses the same icon for balloon tips.
 * Left-clicking opens the list window through App, and Exit hides and disposes the icon before
 * closing the app.
 */
using CyteNia.Tools.Sidekick.Infrastructure.Extensions;
using System;
using System.IO;
using System.Reflection;
using System.Windows;
using System.Windows.Forms;
using Application = System.Windows.Application;

namespace CyteNia.Tools.Sidekick.Infrastructure.Helpers
{
    public static class NotificationHelper
    {
        #region PRIVATE VARIABLES

        static readonly NotifyIcon _notifyIcon = new();

        #endregion

        #region PUBLIC METHODS

        public static void Initialize()
        {
            _notifyIcon.Text = Assembly.GetExecutingAssembly().GetName().Name;
            // Removing the handler first keeps repeated Initialize calls from attaching it twice.
            _notifyIcon.Click -= OpenFileList;
            _notifyIcon.Click += OpenFileList;
            _notifyIcon.ContextMenuStrip = new ContextMenuStrip();
            _notifyIcon.ContextMenuStrip.Items.Add(Resources.Shared.Exit, null, OnNotifyIconExit);
            _notifyIcon.Visible = true;

            // The resource stream is disposed when the method returns, after the Icon has been
            // built from it.
            using var iconStream = Application.GetResourceStream(new Uri("cytenia.ico", UriKind.Relative)).Stream;
            _notifyIcon.Icon = new(iconStream);
        }

        public static void ShowNotification(string message)
        {
            _notifyIcon.BalloonTipTitle = Assembly.GetExecutingAssembly().GetName().Name;
            _notifyIcon.BalloonTipText = message;
            _notifyIcon.BalloonTipIcon = ToolTipIcon.None;
            // Zero is passed as the display timeout; the balloon's text and title are whatever the
            // latest call set.
            _notifyIcon.ShowBalloonTip(0);
        }

        #endregion

        #region EVENTS

        static void OpenFileList(object sender, EventArgs e)
        {
            // Click also fires on right-clicks that open the context menu; only the left button
            // opens the list window.
            var clickE = e as MouseEventArgs;
            if (clickE?.Button == MouseButtons.Left)
            {
                Application.Current.GetApp().OpenListWindow();
            }
        }

        static void OnNotifyIconExit(object sender, EventArgs e)
        {
            // Hidden before disposal so the icon does not linger in the tray after the app closes.
            _notifyIcon.Visible = false;
            _notifyIcon.Dispose();
            Application.Current.GetApp().Close();
        }

        #endregion
    }
}
