/*
 * The social services.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using WelbeRex.Core.Infrastructure.Domain.SocialServices;

namespace WelbeRex.Core.Infrastructure.BusinessLogic.Contracts.IRepositories
{
    public interface ISocialServiceRepository
    {
        Task<IEnumerable<SocialService>> GetSocialServicesAsync();
    }
}
