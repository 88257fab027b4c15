/*
 * Reads sales data for a set of collections, identified by product paths, using a connection
 * string the caller supplies instead of one looked up here. Both public methods turn the path list
 * into a one-column DataTable and send it as the app.productPathTableType table-valued parameter.
 * Any failure, including one while building that table, is logged and answered with an empty list.
 * As a result, callers cannot tell an error from a result with no sales.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Threading.Tasks;
using WelbeRex.Core.Infrastructure.BusinessLogic.Contracts.IRepositories.V3;
using WelbeRex.Core.Infrastructure.Domain.Collections;
using WelbeRex.Core.Infrastructure.Domain.V3.LogSales;
using WelbeRex.Core.Infrastructure.SQL.Extensions;
using Dapper;
using Microsoft.Extensions.Logging;

namespace WelbeRex.Core.Infrastructure.SQL.Repositories
{
    public class LogSalesRepositoryV3 : ILogSalesRepositoryV3
    {
        private readonly ILogger<LogSalesRepositoryV3> _logger;

        public LogSalesRepositoryV3(ILogger<LogSalesRepositoryV3> logger)
        {
            _logger = logger;
        }
        
        public async Task<IEnumerable<LogSalesSummaryModel>> GetSalesSummariesAsync(string connectionString, List<string> productPaths)
        {
            try
            {
                // The table is built inside the try, so a null productPaths makes the foreach in
                // CreateDataTable throw, and the caller gets an empty list.
                var tvpInput = CreateDataTable(productPaths);
                await using var con = new SqlConnection(connectionString);
                return await con.QueryAsyncExt<LogSalesSummaryModel>("app.getSalesSummaryByProductPath", new { productPaths = tvpInput.AsTableValuedParameter("app.productPathTableType") }, commandType: CommandType.StoredProcedure);
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "LogSalesRepositoryV3.GetSalesSummariesAsync - {@ExceptionAdditionalData} - {@ProductPaths}", ex.Data, productPaths);
                return new List<LogSalesSummaryModel>();
            }
        }

        /// <summary>
        /// Builds one string column with one row per path, in input order. Duplicates are kept, and
        /// an empty list yields an empty table. The column layout must match the table type the
        /// procedures expect.
        /// </summary>
        private static DataTable CreateDataTable(IEnumerable<string> productPaths)
        {
            DataTable dt = new DataTable();
            dt.Columns.Add("productPath", typeof(string));
            foreach (var productPath in productPaths)
            {
                dt.Rows.Add(productPath);
            }

            return dt;        
        }


        public async Task<List<CollectionsSalesModel>> GetRecentSalesOffsetAtAsync(string connectionString, List<string> productPaths, int limit, DateTime? offsetAt, DateTime? startAt = null, DateTime? endAt = null)
        {
            try
            {
                var tvpInput = CreateDataTable(productPaths);

                if (endAt != null)
                {
                    // Only an exact midnight matches, because a zero TimeSpan formats as 00:00:00
                    // with no fraction. An endAt of 00:00:00.001 is therefore left alone. A
                    // midnight endAt becomes 23:59:59.999 of the same day, so a date-only end
                    // bound covers that whole day.
                    if (endAt.Value.TimeOfDay.ToString() == "00:00:00")
                    {
                        endAt = endAt.Value.AddDays(1).AddMilliseconds(-1);
                    }
                }
                
                await using var con = new SqlConnection(connectionString);

                // offsetAt, startAt and endAt may be null and are sent as nulls. The adjusted
                // endAt, not the caller's original value, is what the procedure receives and what
                // the error log records.
                var output = await con.QueryAsyncExt<CollectionsSalesModel>("web.getRecentSalesOffsetAt", new { productPaths = tvpInput.AsTableValuedParameter("app.productPathTableType"), limit, offsetAt, startAt, endAt }, commandType: CommandType.StoredProcedure);
                // Dapper's AsList returns the sequence itself when it is already a List and copies
                // it into one otherwise.
                return output.AsList();
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "LogSalesRepositoryV3.GetRecentSalesOffsetAtAsync - {@ExceptionAdditionalData} - {@ProductPaths} - {Limit} - {OffsetAt} - {StartAt} - {EndAt}", ex.Data, productPaths, limit, offsetAt, startAt, endAt);
                return new List<CollectionsSalesModel>();
            }
        }
    }
}
