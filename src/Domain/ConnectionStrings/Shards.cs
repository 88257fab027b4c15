/*
 * One shard database and its connection string.
 */
namespace WelbeRex.Core.Infrastructure.Domain.ConnectionStrings
{
    public class Shards
    {
        public int Id { get; set; }
        public string Name { get; set; }
        public string ConnectionString { get; set; }
    }
}
