/*
 * Marks entities as owned by an account and indexes the AccountId column so lookups by account can
 * use it.
 */
using System;
using Microsoft.EntityFrameworkCore;

namespace BriteRa.Services.SqlServer.Models
{
    [Index(nameof(AccountId))]
    public class BaseAccountEntity : BaseModel, IBaseAccountEntity
    {
        /// <summary>
        /// Account surrogate key.
        /// </summary>
        public Guid AccountId { get; set; }
    }
}
