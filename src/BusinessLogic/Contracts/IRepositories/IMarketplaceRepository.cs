/*
 * A marketplace by its contract address.
 */
using System.Threading.Tasks;
using WelbeRex.Core.Infrastructure.Domain.Marketplaces;

namespace WelbeRex.Core.Infrastructure.BusinessLogic.Contracts.IRepositories
{
    public interface IMarketplaceRepository
    {
        Task<Marketplace> GetMarketplaceByContractAddressAsync(string marketplaceContractAddress);
    }
}
