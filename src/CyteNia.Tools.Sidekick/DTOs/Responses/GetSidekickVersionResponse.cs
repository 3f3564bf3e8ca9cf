/*
 * Holds a version string and an associated URL for that version.
 */
using System;

namespace CyteNia.Tools.Sidekick.DTOs.Responses
{
    public class GetSidekickVersionResponse
    {
        public string Version { get; set; }
        public string Url { get; set; }
    }
}
