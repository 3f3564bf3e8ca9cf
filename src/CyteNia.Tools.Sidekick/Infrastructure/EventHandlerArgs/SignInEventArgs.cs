/*
 * Event data saying whether a sign-in succeeded. The parameterless constructor leaves Success
 * false, and the private setter fixes the value once constructed.
 */
namespace CyteNia.Tools.Sidekick.Infrastructure.EventHandlerArgs
{
    public class SignInEventArgs : System.EventArgs
    {
        #region PUBLIC VARIABLES

        public bool Success { get; private set; }

        #endregion

        #region CONSTRUCTORS

        public SignInEventArgs()
        {
            
        }

        public SignInEventArgs(bool success)
        {
            Success = success;
        }

        #endregion
    }
}
