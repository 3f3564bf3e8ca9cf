using CyteNia.Tools.Sidekick.Infrastructure;
using System;
using System.IO;

namespace CyteNia.Tools.Sidekick.ViewModels
{
    /// <summary>
    /// A tracked document as the windows show it. Links never carry a location, so the local copy
    /// lives in a folder of its own, named by the file id, under the files folder.
    /// </summary>
    public class FileViewModel
    {
        public Guid Id { get; set; }
        public Guid AccountId { get; set; }
        public Guid EnvironmentId { get; set; }
        public Guid FolderId { get; set; }
        public Guid RecordId { get; set; }
        public string Name { get; set; }
        public string EnvironmentName { get; set; }
        public FileStatus Status { get; set; }
        /// <summary>
        /// With the dot, e.g. ".docx".
        /// </summary>
        public string Extension => Path.GetExtension(Name);
        public string Location => Path.Combine(Config.FilesLocation, Id.ToString());
        public string FullPath => Path.Combine(Location, Name);
    }
}
