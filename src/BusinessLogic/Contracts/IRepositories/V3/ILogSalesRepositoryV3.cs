/*
 * Sales of a set of product paths from a caller's database.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using WelbeRex.Core.Infrastructure.Domain.Collections;
using WelbeRex.Core.Infrastructure.Domain.V3.LogSales;

namespace WelbeRex.Core.Infrastructure.BusinessLogic.Contracts.IRepositories.V3
{
    public interface ILogSalesRepositoryV3
    {
        Task<IEnumerable<LogSalesSummaryModel>> GetSalesSummariesAsync(string connectionString, List<string> productPaths);
        Task<List<CollectionsSalesModel>> GetRecentSalesOffsetAtAsync(string connectionString, List<string> productPaths, int limit, DateTime? offsetAt, DateTime? startAt = null, DateTime? endAt = null);
    }
}
