/*
 * Read model that FileQueryHandler fills from File entities through AutoMapper. It has the same
 * fields as CreateFileRequest, and FileCommandHandler uses its Id to delete a matched file.
 */
using CyteNia.Tools.Sidekick.Infrastructure;
using CyteNia.Tools.Sidekick.Models;
using System;

namespace CyteNia.Tools.Sidekick.DTOs.Responses
{
    public class GetFileResponse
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
