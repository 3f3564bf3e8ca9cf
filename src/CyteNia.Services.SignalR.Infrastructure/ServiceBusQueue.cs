namespace CyteNia.Services.SignalR.Infrastructure
{
    /// <summary>
    /// Member names are used as queue names and must match queues that exist.
    /// </summary>
    public enum ServiceBusQueue
    {
        /// <summary>
        /// SignalR Notifications Queue
        /// </summary>
        NotificationsSignalR
    }
}
