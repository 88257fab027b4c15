/*
 * Platform records, and a shard's platform id by name.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using WelbeRex.Core.Infrastructure.Domain.Platforms;

namespace WelbeRex.Core.Infrastructure.BusinessLogic.Contracts.IRepositories
{
    public interface IPlatformRepository
    {
        Task<IEnumerable<Platform>> GetAllAsync();
        Task<IEnumerable<Platform>> GetBlockchainsAsync();
        Task<PlatformDetailModel> GetByNameAsync(string platformName);
        Task<PlatformDetailModel> GetByIdAsync(int platformId);
        Task<PlatformDetailModel> GetPlatformSymbolByNameAsync(string platform);
        Task<int> GetShardPlatformIDByName(string connectionString, string platformName);
    }
}
