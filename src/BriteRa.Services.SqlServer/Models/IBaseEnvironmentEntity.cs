/*
 * Marks an entity as scoped to an environment through its EnvironmentId.
 */
using System;
using BriteRa.Services.SqlServer.Contexts;
using BriteRa.Services.SqlServer.Sharding;
using Microsoft.Extensions.Options;

namespace BriteRa.Services.SqlServer.Models;

public interface IBaseEnvironmentEntity
{
    public Guid EnvironmentId { get; set; }
}
