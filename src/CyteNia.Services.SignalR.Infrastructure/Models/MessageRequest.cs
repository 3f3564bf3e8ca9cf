/*
 * Adds record and folder ids and the refresh type to the shared ids; any id left unset stays
 * Guid.Empty.
 */
#region Using Directives

using System;

#endregion


namespace CyteNia.Services.SignalR.Infrastructure.Models
{
    public class MessageRequest : BaseMessage
    {
        #region Properties

        public Guid RecordId { get; set; }

        public Guid FolderId { get; set; }

        public MessageRequestType Type { get; set; }

        #endregion
    }
}
