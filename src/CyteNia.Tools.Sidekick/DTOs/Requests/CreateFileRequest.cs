/*
 * Carries the data for a new file record. FileCommandHandler.AddAsync maps it to a File entity.
 * Before that, it uses AccountId, EnvironmentId, FolderId, RecordId and Name to find and replace a
 * matching record.
 */
using CyteNia.Tools.Sidekick.Infrastructure;
using System;

namespace CyteNia.Tools.Sidekick.DTOs.Requests
{
    public class CreateFileRequest
    {
        public Guid Id { get; set; }
        public Guid AccountId { get; set; }
        public Guid EnvironmentId { get; set; }
        public string EnvironmentName { get; set; }
        public string Name { get; set; }
        public FileStatus Status { get; set; }
        public Guid UserId { get; set; }
        public Guid FolderId { get; set; }
        public Guid RecordId { get; set; }
        public string LocationPath { get; set; }
    }
}
