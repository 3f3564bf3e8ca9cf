/*
 * Holds the account, environment and user ids that every message carries and the helper fills for
 * each request.
 */
#region Using Directives

using System;

#endregion


namespace CyteNia.Services.SignalR.Infrastructure.Models
{
    public class BaseMessage
    {
        #region Properties

        public Guid AccountId { get; set; }

        public Guid EnvironmentId { get; set; }

        public Guid UserId { get; set; }

        #endregion
    }
}
