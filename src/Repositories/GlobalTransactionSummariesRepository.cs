/*
 * Reads platform-wide transaction summaries from the default database, one stored procedure per
 * granularity: daily, weekly, monthly and bucket ranges, yearly and all-time totals, and one
 * interval summary. Every method has the same shape: get the Default connection string from the
 * helper, open a fresh SqlConnection that is disposed when the method exits, and run the procedure
 * through the QueryAsyncExt or QueryFirstAsyncExt extension. On any exception during the query,
 * the method logs ex.Data with its inputs and returns null, so callers must treat null as failure
 * rather than as an empty result. The class keeps no state beyond its two injected dependencies,
 * so calls can come in any order.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Threading.Tasks;
using WelbeRex.Core.Infrastructure.BusinessLogic.Contracts.IRepositories;
using WelbeRex.Core.Infrastructure.Domain.Blockchains;
using WelbeRex.Core.Infrastructure.Domain.Enums;
using WelbeRex.Core.Infrastructure.SQL.Contracts;
using WelbeRex.Core.Infrastructure.SQL.Extensions;
using Microsoft.Extensions.Logging;

namespace WelbeRex.Core.Infrastructure.SQL.Repositories
{
    public class GlobalTransactionSummariesRepository : IGlobalTransactionSummariesRepository
    {
        /// <summary>
        /// Only ConnectionStringType.Default is ever requested from this helper, so every method in
        /// the class queries the same database.
        /// </summary>
        private readonly ISQLConnectionHelper _sqlConnectionHelper;
        private readonly ILogger<GlobalTransactionSummariesRepository> _logger;

        public GlobalTransactionSummariesRepository(ISQLConnectionHelper sqlConnectionHelper, ILogger<GlobalTransactionSummariesRepository> logger)
        {
            _sqlConnectionHelper = sqlConnectionHelper;
            _logger = logger;
        }

        /// <summary>
        /// Dapper takes the procedure's parameter names from the anonymous object's property names,
        /// so startDate and endDate here are exactly the names the procedure receives. Renaming the
        /// method arguments changes what gets sent.
        /// </summary>
        public async Task<IEnumerable<BlockchainMonthlyTransactionSummaryModel>> GetMonthlyAsync(DateTime startDate, DateTime endDate)
        {
            // The connection string lookup and the SqlConnection constructor sit outside the try.
            // An exception from either one reaches the caller instead of being logged and turned
            // into null.
            var connectionString = _sqlConnectionHelper.GetConnectionStringByType(ConnectionStringType.Default);
            // await using disposes the connection asynchronously on every exit path, including the
            // return from the catch block.
            await using var connection = new SqlConnection(connectionString);
            try
            {
                return await connection.QueryAsyncExt<BlockchainMonthlyTransactionSummaryModel>("api.getGlobalMonthlySummaries", new { startDate, endDate }, commandType: CommandType.StoredProcedure);
            }
            catch (Exception ex)
            {
                // The @ prefix makes the logger destructure ex.Data as a structured object. The
                // date range is logged alongside it so a failing window can be reproduced.
                _logger.LogError(ex, "GlobalTransactionSummariesRepository.GetMonthlyAsync - {@ExceptionAdditionalData} - {StartDate} - {EndDate}", ex.Data, startDate, endDate);
                // Null, not an empty sequence, marks failure here. When the query succeeds, the
                // method passes back whatever the extension returned, unchanged.
                return null;
            }
        }
        
        /// <summary>
        /// Same pattern as the monthly query, with the same parameter names, but it calls the
        /// daily-summaries procedure and maps to the daily model.
        /// </summary>
        public async Task<IEnumerable<BlockchainDailyTransactionSummaryModel>> GetDailyAsync(DateTime startDate, DateTime endDate)
        {
            var connectionString = _sqlConnectionHelper.GetConnectionStringByType(ConnectionStringType.Default);
            await using var connection = new SqlConnection(connectionString);
            try
            {
                return await connection.QueryAsyncExt<BlockchainDailyTransactionSummaryModel>("api.getGlobalDailySummaries", new { startDate, endDate }, commandType: CommandType.StoredProcedure);
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "GlobalTransactionSummariesRepository.GetDailyAsync - {@ExceptionAdditionalData} - {StartDate} - {EndDate}", ex.Data, startDate, endDate);
                return null;
            }
        }
      
        /// <summary>
        /// Takes no arguments and passes no parameter object, so the stored procedure alone decides
        /// which years come back.
        /// </summary>
        public async Task<IEnumerable<GlobalYearlyTransactionSummaryModel>> GetYearlyAsync()
        {
            var connectionString = _sqlConnectionHelper.GetConnectionStringByType(ConnectionStringType.Default);
            await using var connection = new SqlConnection(connectionString);
            try
            {
                return await connection.QueryAsyncExt<GlobalYearlyTransactionSummaryModel>("api.getGlobalYearlySummaries", commandType: CommandType.StoredProcedure);
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "GlobalTransactionSummariesRepository.GetYearlyAsync - {@ExceptionAdditionalData}", ex.Data);
                return null;
            }
        }
        
        /// <summary>
        /// interval is sent to the procedure as given. Zero or negative values reach the database
        /// without a check, and the error log does not record the value.
        /// </summary>
        public async Task<GlobalIntervalSummary> GetIntervalSummaryAsync(int interval)
        {
            var connectionString = _sqlConnectionHelper.GetConnectionStringByType(ConnectionStringType.Default);
            await using var connection = new SqlConnection(connectionString);
            try
            {
                // QueryFirstAsyncExt yields a single row rather than a sequence. If it throws, for
                // example when no row comes back, the catch turns that into null like any other
                // failure.
                return await connection.QueryFirstAsyncExt<GlobalIntervalSummary>("api.getGlobalIntervalSummary", new { interval }, commandType: CommandType.StoredProcedure);
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "GlobalTransactionSummariesRepository.GetIntervalSummaryAsync - {@ExceptionAdditionalData}", ex.Data);
                return null;
            }
        }

        /// <summary>
        /// Parameterless, like the yearly query, but it returns a single TransactionSummaryModel
        /// instead of a sequence.
        /// </summary>
        public async Task<TransactionSummaryModel> GetAllTimeSummaryAsync()
        {
            var connectionString = _sqlConnectionHelper.GetConnectionStringByType(ConnectionStringType.Default);
            await using var connection = new SqlConnection(connectionString);
            try
            {
                return await connection.QueryFirstAsyncExt<TransactionSummaryModel>("api.getGlobalAllTimeSummary", commandType: CommandType.StoredProcedure);
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "GlobalTransactionSummariesRepository.GetAllTimeSummaryAsync - {@ExceptionAdditionalData}", ex.Data);
                return null;
            }
        }
        
        /// <summary>
        /// Unlike the other range queries, this one uses startTime and endTime, and those exact
        /// names become the procedure's parameter names.
        /// </summary>
        public async Task<IEnumerable<BlockchainBucketTransactionSummaryModel>> GetBucketAsync(DateTime startTime, DateTime endTime)
        {
            var connectionString = _sqlConnectionHelper.GetConnectionStringByType(ConnectionStringType.Default);
            await using var connection = new SqlConnection(connectionString);
            try
            {
                return await connection.QueryAsyncExt<BlockchainBucketTransactionSummaryModel>("api.getGlobalBucketSummaries", new { startTime, endTime }, commandType: CommandType.StoredProcedure);
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "GlobalTransactionSummariesRepository.GetBucketAsync - {@ExceptionAdditionalData} - {StartTime} - {EndTime}", ex.Data, startTime, endTime);
                return null;
            }
        }

        /// <summary>
        /// Same shape as the daily and monthly range queries. It sends startDate and endDate to the
        /// weekly-summaries procedure.
        /// </summary>
        public async Task<IEnumerable<BlockchainWeeklyTransactionSummaryModel>> GetWeeklyAsync(DateTime startDate, DateTime endDate)
        {
            var connectionString = _sqlConnectionHelper.GetConnectionStringByType(ConnectionStringType.Default);
            await using var connection = new SqlConnection(connectionString);
            try
            {
                return await connection.QueryAsyncExt<BlockchainWeeklyTransactionSummaryModel>("api.getGlobalWeeklySummaries", new { startDate, endDate }, commandType: CommandType.StoredProcedure);
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "GlobalTransactionSummariesRepository.GetWeeklyAsync - {@ExceptionAdditionalData} - {StartDate} - {EndDate}", ex.Data, startDate, endDate);
                return null;
            }
        }
    }
}
