/*
 * Marks an entity as belonging to an account through AccountId.
 */
using System;

namespace BriteRa.Services.SqlServer.Models;

public interface IBaseAccountEntity
{
    public Guid AccountId { get; set; }
}
