using CyteNia.Tools.Sidekick.Infrastructure.EventHandlerArgs;
using CyteNia.Tools.Sidekick.Infrastructure.Helpers;
using System.Windows;

namespace CyteNia.Tools.Sidekick.Windows
{
    /// <summary>
    /// Interaction logic for SignInWindow.xaml: each time it is shown it runs the sign-in page, then
    /// hides itself, which ends ShowDialog, and reports the outcome.
    /// </summary>
    public partial class SignInWindow : Window
    {
        public delegate void SignInCompletedEventHandler(object sender, SignInEventArgs e);

        public event SignInCompletedEventHandler SignInCompleted;

        public bool IsPageShown { get; private set; }

        public SignInWindow()
        {
            InitializeComponent();
            IsVisibleChanged += SignInWindow_IsVisibleChanged;
        }

        private async void SignInWindow_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (!IsVisible || IsPageShown)
            {
                return;
            }

            IsPageShown = true;
            var success = false;

            try
            {
                success = await AuthenticationHelper.ShowSignInPage() != null;
            }
            catch (Exception ex)
            {
                // A cancelled or failed sign-in counts as unsuccessful.
                ex.LogElmah();
            }

            IsPageShown = false;
            Hide();
            SignInCompleted?.Invoke(this, new SignInEventArgs(success));
        }
    }
}
