/*
 * Settings naming the shard map and the connection to the database that holds its shard map
 * manager.
 */
namespace BriteRa.Services.SqlServer.Options
{
    public class ShardingOptions
    {
        public string ShardMapName { get; set; }
        public string ShardMapManagerConnection { get; set; }
    }
}
