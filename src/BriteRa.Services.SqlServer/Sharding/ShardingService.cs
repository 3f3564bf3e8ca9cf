/*
 * Maps each environment id to a SQL database through an elastic-scale list shard map, and opens
 * connections routed by that map. The constructor loads or creates the shard map manager first,
 * then the named list shard map, and keeps both for the service's lifetime.
 * OpenConnectionForEnvironment registers the environment against the server and database named in
 * the given connection string, then asks the shard map to open a connection for that id.
 * GetConnectionStringForEnvironment builds on that call to return the resolved string.
 */
using System;
using System.Data.Common;
using Microsoft.Azure.SqlDatabase.ElasticScale.ShardManagement;
using Microsoft.Data.SqlClient;
using Microsoft.Extensions.Options;
using BriteRa.Services.SqlServer.Options;

namespace BriteRa.Services.SqlServer.Sharding
{
    public class ShardingService : IShardingService
    {
        /// <summary>
        /// These fields are set once from the options value in the constructor and are readonly, so
        /// later changes to the options are not seen here.
        /// </summary>
        private readonly string _shardMapName;
        private readonly string _shardMapManagerConnection;
        private readonly ShardMapManager _shardMapManager;
        private readonly ListShardMap<Guid> _shardMap;

        public ShardingService(IOptions<ShardingOptions> options)
        {
            _shardMapName = options.Value.ShardMapName;
            _shardMapManagerConnection = options.Value.ShardMapManagerConnection;
            // Must run before GetListShardMap, which reads _shardMapManager.
            _shardMapManager = GetShardMapManager();
            _shardMap = GetListShardMap();
        }

        private ShardMapManager GetShardMapManager()
        {
            // With the lazy load policy, mappings are fetched on demand instead of all being
            // loaded up front; if no manager exists at this connection, one is created there.
            if (!ShardMapManagerFactory.TryGetSqlShardMapManager(
                _shardMapManagerConnection,
                ShardMapManagerLoadPolicy.Lazy,
                out ShardMapManager shardMapManager))
                return ShardMapManagerFactory.CreateSqlShardMapManager(
                    _shardMapManagerConnection
                    );
            else
                return shardMapManager;
        }

        private ListShardMap<Guid> GetListShardMap()
        {
            // Gets the map by name or creates it, so the first run against an empty manager
            // database sets the map up.
            if (!_shardMapManager.TryGetListShardMap(
                _shardMapName,
                out ListShardMap<Guid> shardMap))
                return _shardMapManager.CreateListShardMap<Guid>(
                    _shardMapName
                    );
            else
                return shardMap;
        }

        private bool RegisterEnvironment(
            Guid environmentId,
            string server,
            string database
            )
        {
            // An environment that is already mapped keeps its existing shard even if the given
            // server and database differ; only unmapped ids get a new point mapping.
            if (!_shardMap.TryGetMappingForKey(environmentId, out PointMapping<Guid> mapping))
            {
                ShardLocation shardLocation = new ShardLocation(server, database);
                // Reuses a shard already registered at this location, so several environments can
                // share one database.
                if (!_shardMap.TryGetShard(shardLocation, out Shard shard))
                    shard = _shardMap.CreateShard(shardLocation);

                mapping = _shardMap.CreatePointMapping(
                    environmentId, shard
                    );
            }

            return mapping != null;
        }

        public SqlConnection OpenConnectionForEnvironment(
            SqlConnectionStringBuilder connstr,
            Guid environmentId
            )
        {
            // Copies credentials and connection settings but leaves out DataSource and
            // InitialCatalog; the shard map supplies the server and database of the mapped shard.
            SqlConnectionStringBuilder connstrbuilder = new SqlConnectionStringBuilder
            {
                UserID = connstr.UserID,
                Password = connstr.Password,
                IntegratedSecurity = connstr.IntegratedSecurity,
                MaxPoolSize = connstr.MaxPoolSize,
                PersistSecurityInfo = connstr.PersistSecurityInfo,
                MultipleActiveResultSets = connstr.MultipleActiveResultSets,
                Encrypt = connstr.Encrypt,
                TrustServerCertificate = connstr.TrustServerCertificate,
                ConnectTimeout = connstr.ConnectTimeout,
                ColumnEncryptionSetting = connstr.ColumnEncryptionSetting
            };

            RegisterEnvironment(environmentId, connstr.DataSource, connstr.InitialCatalog);

            // Validate has the library check the mapping against the shard before it hands back
            // the open connection.
            return _shardMap.OpenConnectionForKey(
                environmentId,
                connstrbuilder.ConnectionString,
                ConnectionOptions.Validate
                );
        }

        /// <summary>
        /// Opens a real connection only to read back the resolved string; the connection is
        /// disposed on return. The open connection's string no longer shows the password, so the
        /// given one is put back.
        /// </summary>
        public string GetConnectionStringForEnvironment(
            SqlConnectionStringBuilder connstr,
            Guid environmentId
            )
        {
            using SqlConnection conn = OpenConnectionForEnvironment(
                connstr, environmentId
                );

            return new SqlConnectionStringBuilder(conn.ConnectionString) { Password = connstr.Password }.ConnectionString;
        }
    }
}
