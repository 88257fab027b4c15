/*
 * Reads per-platform transaction summaries from the default database at three granularities:
 * monthly, daily and time bucket. Each method builds a connection, runs one stored procedure with
 * the platform and a date or time range, and returns the mapped rows. Unlike the airdrop lookups,
 * query failures are logged and swallowed, so callers get null rather than an exception and must
 * check for it. Errors raised while building the connection happen before the try block and still
 * reach the caller.
 */
using WelbeRex.Core.Infrastructure.BusinessLogic.Contracts.IRepositories;
using WelbeRex.Core.Infrastructure.Domain.Blockchains;
using WelbeRex.Core.Infrastructure.Domain.Enums;
using WelbeRex.Core.Infrastructure.SQL.Contracts;
using WelbeRex.Core.Infrastructure.SQL.Extensions;
using Microsoft.Extensions.Logging;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Threading.Tasks;

namespace WelbeRex.Core.Infrastructure.SQL.Repositories
{
    public class BlockchainTransactionSummariesRepository : IBlockchainTransactionSummariesRepository
    {
        private readonly ISQLConnectionHelper _sqlConnectionHelper;
        private readonly ILogger<BlockchainTransactionSummariesRepository> _logger;

        public BlockchainTransactionSummariesRepository(ISQLConnectionHelper sqlConnectionHelper, ILogger<BlockchainTransactionSummariesRepository> logger)
        {
            _sqlConnectionHelper = sqlConnectionHelper;
            _logger = logger;
        }

        /// <summary>
        /// Returns null, not an empty sequence, when the query fails.
        /// </summary>
        public async Task<IEnumerable<BlockchainMonthlyTransactionSummaryModel>> GetMonthlyAsync(string platform, DateTime startDate, DateTime endDate)
        {
            // creates a new instance of SqlConnection based on the connection string provided by _sqlConnectionHelper
            var connectionString = _sqlConnectionHelper.GetConnectionStringByType(ConnectionStringType.DefaultConnection);
            // The connection is created before the try block, so a failure in
            // GetConnectionStringByType or in the SqlConnection constructor is not logged here and
            // propagates to the caller.
            await using var connection = new SqlConnection(connectionString);

            try
            {
                // Awaiting inside the method keeps the connection alive until the rows are
                // returned. The await using declaration then disposes it on exit, including the
                // exit through the catch block.
                return await connection.QueryAsyncExt<BlockchainMonthlyTransactionSummaryModel>(
                 "api.getPlatformMonthlySummaries_blockchain",
                 new
                 {
                     platform,
                     startDate,
                     endDate
                 },
                 null,
                 null,
                 CommandType.StoredProcedure
             );
            }
            catch (Exception ex)
            {
                // nameof gives the short class name here, whereas the airdrop repository logs the
                // full type name. The doubled braces become placeholders bound in order to
                // ex.Data, platform, startDate and endDate.
                _logger.LogError(ex, $"{nameof(BlockchainTransactionSummariesRepository)}.{nameof(GetMonthlyAsync)} - {{@ExceptionAdditionalData}} - {{Platform}} - {{StartDate}} - {{EndDate}}", ex.Data, platform, startDate, endDate);
                return null;
            }
        }

        /// <summary>
        /// Follows the same flow as GetMonthlyAsync; only the procedure name and the element type
        /// differ.
        /// </summary>
        public async Task<IEnumerable<BlockchainDailyTransactionSummaryModel>> GetDailyAsync(string platform, DateTime startDate, DateTime endDate)
        {
            // creates a new instance of SqlConnection based on the connection string provided by _sqlConnectionHelper
            var connectionString = _sqlConnectionHelper.GetConnectionStringByType(ConnectionStringType.DefaultConnection);
            await using var connection = new SqlConnection(connectionString);

            try
            {
                return await connection.QueryAsyncExt<BlockchainDailyTransactionSummaryModel>(
                 "api.getPlatformDailySummaries_blockchain",
                 new
                 {
                     platform,
                     startDate,
                     endDate
                 },
                 null,
                 null,
                 CommandType.StoredProcedure
             );
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, $"{nameof(BlockchainTransactionSummariesRepository)}.{nameof(GetDailyAsync)} - {{@ExceptionAdditionalData}} - {{Platform}} - {{StartDate}} - {{EndDate}}", ex.Data, platform, startDate, endDate);
                return null;
            }
        }

        public async Task<IEnumerable<BlockchainBucketTransactionSummaryModel>> GetBucketAsync(string platform, DateTime startTime, DateTime endTime)
        {
            // creates a new instance of SqlConnection based on the connection string provided by _sqlConnectionHelper
            var connectionString = _sqlConnectionHelper.GetConnectionStringByType(ConnectionStringType.DefaultConnection);
            await using var connection = new SqlConnection(connectionString);

            try
            {
                // The range arguments are named startTime and endTime, so the anonymous object
                // sends properties with those names rather than the startDate and endDate used by
                // the monthly and daily calls.
                return await connection.QueryAsyncExt<BlockchainBucketTransactionSummaryModel>(
                 "api.getPlatformBucketSummaries_blockchain",
                 new
                 {
                     platform,
                     startTime,
                     endTime
                 },
                 null,
                 null,
                 CommandType.StoredProcedure
             );
            }
            catch (Exception ex)
            {
                // The placeholders follow the startTime and endTime names, so the bucket range is
                // logged under its own keys.
                _logger.LogError(ex, $"{nameof(BlockchainTransactionSummariesRepository)}.{nameof(GetBucketAsync)} - {{@ExceptionAdditionalData}} - {{Platform}} - {{StartTime}} - {{EndTime}}", ex.Data, platform, startTime, endTime);
                return null;
            }
        }
    }
}
