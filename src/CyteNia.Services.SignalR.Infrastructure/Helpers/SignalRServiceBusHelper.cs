/*
 * Turns refresh requests into JSON messages and sends them to an Azure Service Bus queue. The
 * constructor builds one client from the configured connection string. Each public method fills a
 * MessageRequest and hands it, with a queue, to the private send. That send first makes sure the
 * held sender targets the queue, then serializes and sends the message. The queue's entity path is
 * the enum member's name. Disposal closes the sender, then the client.
 */
#region Using Directives

using System;
using System.Text.Json;
using System.Threading.Tasks;

using Azure.Messaging.ServiceBus;

using CyteNia.Services.SignalR.Infrastructure.Interfaces;
using CyteNia.Services.SignalR.Infrastructure.Models;
using CyteNia.Services.SignalR.Infrastructure.Options;

using Microsoft.Extensions.Options;

#endregion


namespace CyteNia.Services.SignalR.Infrastructure.Helpers
{
    public class SignalRServiceBusHelper : ISignalRServiceBusHelper, IAsyncDisposable, IDisposable
    {
        #region Fields

        private ServiceBusClient _client;

        private ServiceBusSender _sender;

        #endregion

        #region Init

        /// <summary>
        /// The client is created once here and shared by every sender the helper makes.
        /// </summary>
        public SignalRServiceBusHelper(IOptions<SignalROptions> options)
        {
            _client = new ServiceBusClient(options.Value.ConnectionString);
        }

        #endregion

        #region Methods
        
        /// <summary>
        /// Calls to the queue the held sender serves reuse it; a sender is created only for
        /// another queue.
        /// </summary>
        private void InitQueueSender(ServiceBusQueue queue)
        {
            // On the first call _sender is null, so the comparison with "NotificationsSignalR"
            // fails and a sender is created; later calls for that queue keep it.
            if (_sender?.EntityPath != queue.ToString())
                _sender = _client.CreateSender(queue.ToString());
        }

        private async Task SendMessageAsync(object message)
        {
            // The argument is typed object, so its runtime type is serialized, inherited ids
            // included; Type goes out as a number, e.g. RefreshPendingBinTable as 1.
            var sbMessage = new ServiceBusMessage(JsonSerializer.Serialize(message));

            try
            {
                await _sender.SendMessageAsync(sbMessage).ConfigureAwait(false);
            }
            catch (Exception)
            {
            }
        }

        private async Task SendMessageAsync(ServiceBusQueue queue, MessageRequest message)
        {
            InitQueueSender(queue);

            // The cast picks the object overload instead of calling this method again.
            await SendMessageAsync((object)message);
        }

        #endregion

        #region API Methods

        /// <summary>
        /// RecordId and FolderId stay at Guid.Empty for this request type.
        /// </summary>
        public async Task RefreshPendingBinTableAsync(Guid accountId, Guid environmentId, Guid userId)
        {
            var message = new MessageRequest
            {
                AccountId = accountId,
                EnvironmentId = environmentId,
                UserId = userId,
                Type = MessageRequestType.RefreshPendingBinTable
            };

            await SendMessageAsync(ServiceBusQueue.NotificationsSignalR, message);
        }

        public async Task RefreshFilesTableAsync(Guid accountId, Guid environmentId, Guid userId, Guid recordId, Guid folderId)
        {
            var message = new MessageRequest
            {
                AccountId = accountId,
                EnvironmentId = environmentId,
                UserId = userId,
                RecordId = recordId,
                FolderId = folderId,
                Type = MessageRequestType.RefreshFilesTable
            };

            await SendMessageAsync(ServiceBusQueue.NotificationsSignalR, message);
        }

        #endregion

        #region Async Dispose Implementation

        public async ValueTask DisposeAsync()
        {
            await DisposeAsyncCore().ConfigureAwait(false);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// The sender is disposed before the client that created it; clearing both fields makes a
        /// repeated disposal do nothing.
        /// </summary>
        protected virtual async ValueTask DisposeAsyncCore()
        {
            if (_sender != null)
            {
                await _sender.DisposeAsync().ConfigureAwait(false);
            }

            if (_client != null)
            {
                await _client.DisposeAsync().ConfigureAwait(false);
            }

            _sender = null;
            _client = null;
        }

        /// <summary>
        /// Waits for the asynchronous disposal, so the client and sender are closed on return.
        /// </summary>
        public void Dispose()
        {
            DisposeAsync().AsTask().GetAwaiter().GetResult();
        }

        #endregion
    }
}
