/*
 * Adds an environment key to account-owned entities, with a composite index on AccountId then
 * EnvironmentId for lookups scoped to both keys.
 */
using System;
using Microsoft.EntityFrameworkCore;

namespace BriteRa.Services.SqlServer.Models
{
    [Index(nameof(AccountId), nameof(EnvironmentId))]
    public class BaseEnvironmentEntity : BaseAccountEntity, IBaseEnvironmentEntity
    {
        /// <summary>
        /// Environment surrogate key.
        /// </summary>
        public Guid EnvironmentId { get; set; }
    }
}
