/*
 * Transaction summaries across all platforms.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using WelbeRex.Core.Infrastructure.Domain.Blockchains;

namespace WelbeRex.Core.Infrastructure.BusinessLogic.Contracts.IRepositories
{
    public interface IGlobalTransactionSummariesRepository
    {
        Task<IEnumerable<BlockchainMonthlyTransactionSummaryModel>> GetMonthlyAsync(DateTime startDate, DateTime endDate);
        Task<IEnumerable<BlockchainDailyTransactionSummaryModel>> GetDailyAsync(DateTime startDate, DateTime endDate);
        Task<IEnumerable<GlobalYearlyTransactionSummaryModel>> GetYearlyAsync();
        Task<GlobalIntervalSummary> GetIntervalSummaryAsync(int interval);
        Task<TransactionSummaryModel> GetAllTimeSummaryAsync();
        Task<IEnumerable<BlockchainBucketTransactionSummaryModel>> GetBucketAsync(DateTime startTime, DateTime endTime);
        Task<IEnumerable<BlockchainWeeklyTransactionSummaryModel>> GetWeeklyAsync(DateTime startDate, DateTime endDate);
    }
}
