/*
 * Carries the Service Bus connection string the helper builds its client from, set through the
 * registration delegate.
 */
#region Using Directives


#endregion


namespace CyteNia.Services.SignalR.Infrastructure.Options
{
    public class SignalROptions
    {
        #region Init

        public string ConnectionString { get; set; }

        public SignalROptions()
        {
            
        }

        #endregion
    }
}
