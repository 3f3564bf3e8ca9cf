/*
 * Holds a file id, a new name and an optional numeric status.
 */
using System;

namespace CyteNia.Tools.Sidekick.DTOs.Requests
{
    public class UpdateFileRequest
    {
        public Guid Id { get; set; }
        public string Name { get; set; }
        public int? Status { get; set; }
    }
}
