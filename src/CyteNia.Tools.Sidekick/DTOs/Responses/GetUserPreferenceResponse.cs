/*
 * Read model for a user's stored preference, produced by UserPreferenceQueryHandler.GetAsync.
 */
using System;

namespace CyteNia.Tools.Sidekick.DTOs.Responses
{
    public class GetUserPreferenceResponse
    {
        public Guid UserId { get; set; }
        public Guid AccountId { get; set; }
        public Guid CurrentEnvironmentId { get; set; }
    }
}
