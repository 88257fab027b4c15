/*
 * Sales of one token from a collection's database.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using WelbeRex.Core.Infrastructure.Domain.Collections;
using WelbeRex.Core.Infrastructure.Domain.Tokens;

namespace WelbeRex.Core.Infrastructure.BusinessLogic.Contracts.IRepositories.V3
{
    public interface ISalesRepository
    {
        Task<List<TokenSaleModel>> GetTokenSalesAsync(CollectionWithAddressModel collectionConfiguration, string tokenId, string address);
    }
}
