using BriteRa.Services.SqlServer.Models;
using CyteNia.Tools.Sidekick.Infrastructure;
using System;

namespace CyteNia.Tools.Sidekick.Models
{
    /// <summary>
    /// A document downloaded from the cloud and tracked until it is uploaded or discarded.
    /// </summary>
    public class File : BaseEnvironmentEntity
    {
        public string Name { get; set; }
        public FileStatus Status { get; set; }
        public Guid UserId { get; set; }
        public Guid FolderId { get; set; }
        public Guid RecordId { get; set; }
        public string LocationPath { get; set; }
        public string EnvironmentName { get; set; }
    }
}
