/*
 * Transaction summaries of one platform, monthly, daily and by time bucket.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using WelbeRex.Core.Infrastructure.Domain.Blockchains;

namespace WelbeRex.Core.Infrastructure.BusinessLogic.Contracts.IRepositories
{
    public interface IBlockchainTransactionSummariesRepository
    {
        Task<IEnumerable<BlockchainMonthlyTransactionSummaryModel>> GetMonthlyAsync(string platform, DateTime startDate, DateTime endDate);
        Task<IEnumerable<BlockchainDailyTransactionSummaryModel>> GetDailyAsync(string platform, DateTime startDate, DateTime endDate);
        Task<IEnumerable<BlockchainBucketTransactionSummaryModel>> GetBucketAsync(string platform, DateTime startTime, DateTime endTime);
    }
}
