/*
 * Input to UserPreferenceCommandHandler.AddAsync, which maps it to a UserPreference entity.
 */
using System;

namespace CyteNia.Tools.Sidekick.DTOs.Requests
{
    public class CreateUserPreferenceRequest
    {
        public Guid UserId { get; set; }
        public Guid AccountId { get; set; }
        public Guid CurrentEnvironmentId { get; set; }
    }
}
