// Stand-in for the ElasticScale client package, which is not served here: shard map managers, list
// shard maps, shards and point mappings are kept in memory for the life of the process, and only
// OpenConnectionForKey reaches a real SQL Server.
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Data.SqlClient;

namespace Microsoft.Azure.SqlDatabase.ElasticScale.ShardManagement
{
    public enum ShardMapManagerLoadPolicy
    {
        Lazy,
        Eager
    }

    public enum ConnectionOptions
    {
        None,
        Validate
    }

    public static class ShardMapManagerFactory
    {
        private static readonly Dictionary<string, ShardMapManager> _managers = new Dictionary<string, ShardMapManager>();

        /// <summary>
        /// loadPolicy is ignored here. The library uses it to decide whether mappings are loaded
        /// lazily or eagerly.
        /// </summary>
        public static bool TryGetSqlShardMapManager(string connectionString, ShardMapManagerLoadPolicy loadPolicy, out ShardMapManager shardMapManager)
        {
            lock (_managers)
            {
                return _managers.TryGetValue(connectionString, out shardMapManager);
            }
        }

        public static ShardMapManager CreateSqlShardMapManager(string connectionString)
        {
            lock (_managers)
            {
                return _managers[connectionString] = new ShardMapManager();
            }
        }
    }

    public class ShardMapManager
    {
        private readonly Dictionary<string, object> _maps = new Dictionary<string, object>();

        public bool TryGetListShardMap<TKey>(string shardMapName, out ListShardMap<TKey> shardMap)
        {
            shardMap = _maps.TryGetValue(shardMapName, out var map) ? map as ListShardMap<TKey> : null;
            return shardMap != null;
        }

        public ListShardMap<TKey> CreateListShardMap<TKey>(string shardMapName)
        {
            var shardMap = new ListShardMap<TKey>();
            _maps.Add(shardMapName, shardMap);
            return shardMap;
        }
    }

    public record ShardLocation(string DataSource, string Database);

    public record Shard(ShardLocation Location);

    public record PointMapping<TKey>(TKey Value, Shard Shard);

    public class ListShardMap<TKey>
    {
        private readonly List<Shard> _shards = new List<Shard>();
        private readonly Dictionary<TKey, PointMapping<TKey>> _mappings = new Dictionary<TKey, PointMapping<TKey>>();

        public bool TryGetMappingForKey(TKey key, out PointMapping<TKey> mapping) => _mappings.TryGetValue(key, out mapping);

        public bool TryGetShard(ShardLocation location, out Shard shard)
        {
            shard = _shards.FirstOrDefault(x => x.Location == location);
            return shard != null;
        }

        public Shard CreateShard(ShardLocation location)
        {
            var shard = new Shard(location);
            _shards.Add(shard);
            return shard;
        }

        public PointMapping<TKey> CreatePointMapping(TKey key, Shard shard)
        {
            var mapping = new PointMapping<TKey>(key, shard);
            // A duplicate key throws ArgumentException from Dictionary.Add here, where the library
            // raises its own shard management exception.
            _mappings.Add(key, mapping);
            return mapping;
        }

        /// <summary>
        /// The connection string carries credentials only; server and database come from the
        /// key's mapping.
        /// </summary>
        public SqlConnection OpenConnectionForKey(TKey key, string connectionString, ConnectionOptions options)
        {
            // options is ignored here: ConnectionOptions.Validate does not check the mapping
            // against the shard, as the library does.
            var builder = new SqlConnectionStringBuilder(connectionString);
            if (!string.IsNullOrEmpty(builder.DataSource) || !string.IsNullOrEmpty(builder.InitialCatalog))
                throw new ArgumentException("The connection string must not name a server or database.", nameof(connectionString));

            if (!TryGetMappingForKey(key, out var mapping))
                throw new KeyNotFoundException($"No mapping for key {key}.");

            builder.DataSource = mapping.Shard.Location.DataSource;
            builder.InitialCatalog = mapping.Shard.Location.Database;

            var connection = new SqlConnection(builder.ConnectionString);
            connection.Open();
            return connection;
        }
    }
}
