/*
 * Owner names of an address on a platform.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using WelbeRex.Core.Infrastructure.Domain.OwnerNames;

namespace WelbeRex.Core.Infrastructure.BusinessLogic.Contracts.IRepositories
{
    public interface IOwnerNameLookupRepository
    {
        Task<IEnumerable<OwnerNameLookup>> GetAllAsync(string address, string platform);
    }
}
