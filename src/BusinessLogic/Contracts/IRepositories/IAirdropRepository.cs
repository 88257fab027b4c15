/*
 * Airdrop lookups: allocation check, snapshot of a date range, Twitter handle check.
 */
using System;
using System.Threading.Tasks;
using WelbeRex.Core.Infrastructure.Domain.Airdrop;

namespace WelbeRex.Core.Infrastructure.BusinessLogic.Contracts.IRepositories
{
    public interface IAirdropRepository
    {
        Task<AllocationModel> CheckAllocationAsync(string address, string platform);
        Task<SnapshotModel> GenerateSnapshotAsync(DateTime startDate, DateTime endDate);
        Task<bool> IsTwitterHandleExistAsync(string twitterHandle);
    }
}
