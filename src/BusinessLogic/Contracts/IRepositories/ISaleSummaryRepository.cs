/*
 * Daily and monthly sale summaries of one collection.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using WelbeRex.Core.Infrastructure.Domain.Collections;

namespace WelbeRex.Core.Infrastructure.BusinessLogic.Contracts.IRepositories
{
    public interface ISaleSummaryRepository
    {
        Task<IEnumerable<CollectionSaleSummaryDaily>> GetDailyCollectionSaleSummariesAsync(string productPath);
        Task<IEnumerable<CollectionSaleSummaryMonthly>> GetMonthlyCollectionSaleSummariesAsync(string productPath);
    }
}
