/*
 * Names the refresh a queued request asks for, numbered 0 and 1.
 */
namespace CyteNia.Services.SignalR.Infrastructure
{
    public enum MessageRequestType
    {
        RefreshFilesTable,
        RefreshPendingBinTable
    }
}
