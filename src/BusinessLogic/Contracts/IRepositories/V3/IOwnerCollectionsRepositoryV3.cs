/*
 * Token rows for a list of token ids from a caller's database.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using WelbeRex.Core.Infrastructure.Domain.V3.OwnerCollections;

namespace WelbeRex.Core.Infrastructure.BusinessLogic.Contracts.IRepositories.V3
{
    public interface IOwnerCollectionsRepositoryV3
    {
        Task<List<OwnerCollectionDataModel>> GetTokensCSV(string connectionString, List<string> tokenIds);
    }
}
