using System;
using System.ComponentModel.DataAnnotations;

namespace CyteNia.Tools.Sidekick.Models
{
    /// <summary>
    /// One row per user, keyed by the user id: the account and the environment the user works in.
    /// </summary>
    public class UserPreference
    {
        [Key]
        public Guid UserId { get; set; }
        public Guid AccountId { get; set; }
        public Guid CurrentEnvironmentId { get; set; }
    }
}
