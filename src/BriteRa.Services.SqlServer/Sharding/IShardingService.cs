/*
 * Resolves an environment-specific connection string, or opened connection, from a base builder
 * and environment id.
 */
using System;
using Microsoft.Data.SqlClient;

namespace BriteRa.Services.SqlServer.Sharding;

public interface IShardingService
{
    SqlConnection OpenConnectionForEnvironment(SqlConnectionStringBuilder connstr, Guid environmentId);
    string GetConnectionStringForEnvironment(SqlConnectionStringBuilder connstr, Guid environmentId);
}
