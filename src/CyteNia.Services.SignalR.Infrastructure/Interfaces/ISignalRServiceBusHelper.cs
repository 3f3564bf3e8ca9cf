/*
 * Declares the two refresh notifications callers can request, each addressed by account,
 * environment and user ids, so consumers need not depend on the Service Bus helper.
 */
#region Using Directives

using System;
using System.Threading.Tasks;

#endregion


namespace CyteNia.Services.SignalR.Infrastructure.Interfaces
{
    public interface ISignalRServiceBusHelper
    {
        #region Methods

        Task RefreshPendingBinTableAsync(Guid accountId, Guid environmentId, Guid userId);
    
        Task RefreshFilesTableAsync(Guid accountId, Guid environmentId, Guid userId, Guid recordId, Guid folderId);
    
        #endregion
    }
}
