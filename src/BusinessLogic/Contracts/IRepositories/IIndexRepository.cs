/*
 * The available market indexes.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using WelbeRex.Core.Infrastructure.Domain.NftIndexes;

namespace WelbeRex.Core.Infrastructure.BusinessLogic.Contracts.IRepositories
{
    public interface IIndexRepository
    {
        Task<IEnumerable<Index>> GetAllAsync();
    }
}
