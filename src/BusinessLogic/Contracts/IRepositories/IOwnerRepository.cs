/*
 * Owner analytics from a caller's database.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using WelbeRex.Core.Infrastructure.Domain.V3.Owners;

namespace WelbeRex.Core.Infrastructure.BusinessLogic.Contracts.IRepositories
{
    public interface IOwnerRepository
    {
        Task<OwnerCSVModel> GetOwnerCSVAsync(string connectionString, string address);
        Task<List<OwnerCSVOvertimeModel>> GetOwnerCSVOvertimeAsync(string connectionString, string address, string fetchDataType);
        Task<List<OwnerTopTokensCSVModel>> GetTopTokensCSVAsync(string connectionString, int start, int number, string series, string setName);
    }
}
