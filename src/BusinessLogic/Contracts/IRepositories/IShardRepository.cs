/*
 * The shard connection list.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using WelbeRex.Core.Infrastructure.Domain.ConnectionStrings;

namespace WelbeRex.Core.Infrastructure.BusinessLogic.Contracts.IRepositories
{
    public interface IShardRepository
    {
        Task<IEnumerable<Shards>> GetAllAsync();
    }
}
