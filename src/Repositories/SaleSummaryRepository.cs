/*
 * Reads daily and monthly sale summaries for one collection, keyed by productPath, from the
 * default database. Both methods follow the same steps: get the connection string from the helper,
 * call a stored procedure, and return its rows as they come. On any failure they log the product
 * path and rethrow.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Threading.Tasks;
using WelbeRex.Core.Infrastructure.BusinessLogic.Contracts.IRepositories;
using WelbeRex.Core.Infrastructure.Domain.Collections;
using WelbeRex.Core.Infrastructure.Domain.Enums;
using WelbeRex.Core.Infrastructure.SQL.Contracts;
using WelbeRex.Core.Infrastructure.SQL.Extensions;
using Microsoft.Extensions.Logging;

namespace WelbeRex.Core.Infrastructure.SQL.Repositories;

public class SaleSummaryRepository : ISaleSummaryRepository
{
    private readonly ISQLConnectionHelper _sqlConnectionHelper;

    private readonly ILogger<SaleSummaryRepository> _logger;

    public SaleSummaryRepository(ISQLConnectionHelper sqlConnectionHelper, ILogger<SaleSummaryRepository> logger)
    {
        _sqlConnectionHelper = sqlConnectionHelper;
        _logger = logger;
    }

    public async Task<IEnumerable<CollectionSaleSummaryDaily>> GetDailyCollectionSaleSummariesAsync(string productPath)
    {
        try
        {
            // This is inside the try, unlike in OwnerNameLookupRepository, so a failure getting
            // the connection string is logged too.
            var connectionString = _sqlConnectionHelper.GetConnectionStringByType(ConnectionStringType.Default);
            await using var con = new SqlConnection(connectionString);
            // The enumerable is returned directly with no ToList, so its materialisation depends
            // on QueryAsyncExt.
            return await con.QueryAsyncExt<CollectionSaleSummaryDaily>(
                "[api].[getcollectionDailySalesSummaries]", new {productPath},
                null, null, CommandType.StoredProcedure);
        }
        catch (Exception ex)
        {
            _logger.LogError(ex,
                "WelbeRex.Core.Infrastructure.SQL.Repositories.SaleSummaryRepository.GetDailyCollectionSaleSummariesAsync - {@ExceptionAdditionalData} - {ProductPath}",
                ex.Data, productPath);
            throw;
        }
    }

    public async Task<IEnumerable<CollectionSaleSummaryMonthly>> GetMonthlyCollectionSaleSummariesAsync(string productPath)
    {
        try
        {
            // Same flow as the daily method; only the procedure name and the row type differ.
            var connectionString = _sqlConnectionHelper.GetConnectionStringByType(ConnectionStringType.Default);
            await using var con = new SqlConnection(connectionString);
            return await con.QueryAsyncExt<CollectionSaleSummaryMonthly>( 
                "[api].[getcollectionMonthlySummaries]", new {productPath},
                null, null, CommandType.StoredProcedure);
        }
        catch (Exception ex)
        {
            _logger.LogError(ex,
                "WelbeRex.Core.Infrastructure.SQL.Repositories.SaleSummaryRepository.GetMonthlyCollectionSaleSummariesAsync - {@ExceptionAdditionalData} - {ProductPath}",
                ex.Data, productPath);
            // Rethrowing keeps an empty result and a failure distinct for callers.
            throw;
        }
    }
}
