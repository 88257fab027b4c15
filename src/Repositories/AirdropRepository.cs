/*
 * Runs airdrop lookups against the default database. Each method builds its own connection from
 * the injected helper, calls one stored procedure with its arguments as parameters, and returns
 * the first result or a default. The helper and the logger are the only state shared between
 * calls. Any failure is logged together with the inputs and then rethrown to the caller.
 */
using WelbeRex.Core.Infrastructure.BusinessLogic.Contracts.IRepositories;
using WelbeRex.Core.Infrastructure.Domain.Airdrop;
using WelbeRex.Core.Infrastructure.Domain.Enums;
using WelbeRex.Core.Infrastructure.SQL.Contracts;
using WelbeRex.Core.Infrastructure.SQL.Extensions;
using Microsoft.Extensions.Logging;
using System;
using System.Data;
using System.Data.SqlClient;
using System.Threading.Tasks;

namespace WelbeRex.Core.Infrastructure.SQL.Repositories
{
    public class AirdropRepository : IAirdropRepository
    {
        /// <summary>
        /// Supplies a connection string each time a method runs, so no connection is kept between
        /// calls.
        /// </summary>
        private readonly ISQLConnectionHelper _sqlConnectionHelper;
        private readonly ILogger<AirdropRepository> _logger;

        public AirdropRepository(ISQLConnectionHelper sqlConnectionHelper, ILogger<AirdropRepository> logger)
        {
            _sqlConnectionHelper = sqlConnectionHelper;
            _logger = logger;
        }

        public async Task<AllocationModel> CheckAllocationAsync(string address, string platform)
        {
            try
            {
                // creates a new instance of SqlConnection based on the connection string provided by _sqlConnectionHelper
                await using var con = new SqlConnection(_sqlConnectionHelper.GetConnectionStringByType(ConnectionStringType.DefaultConnection));

                // Awaiting here, rather than returning the task, keeps the connection open until
                // the query completes; the await using scope disposes it only after this method
                // finishes. The anonymous object's property names come from the argument names, so
                // renaming address or platform renames what is sent.
                return await con.QueryFirstOrDefaultAsyncExt<AllocationModel>
                (
                    "[airdrop].[allocationChecker]",
                    new
                    {
                        address,
                        platform
                    },
                    commandType: CommandType.StoredProcedure
                );
            }
            catch (Exception ex)
            {
                // The interpolation inserts the full type name and the method name. The doubled
                // braces leave single-brace placeholders that the logger binds in order to ex.Data
                // (destructured because of the @), address and platform. The bare throw then
                // rethrows the exception with its original stack trace.
                _logger.LogError(ex, $"{typeof(AirdropRepository)}.{nameof(CheckAllocationAsync)} - {{@ExceptionAdditionalData}} - {{Address}} - {{Platform}}", ex.Data, address, platform);
                throw;
            }
        }

        /// <summary>
        /// startDate and endDate are passed on unchanged; nothing here checks that startDate comes
        /// before endDate.
        /// </summary>
        public async Task<SnapshotModel> GenerateSnapshotAsync(DateTime startDate, DateTime endDate)
        {
            try
            {
                // creates a new instance of SqlConnection based on the connection string provided by _sqlConnectionHelper
                await using var con = new SqlConnection(_sqlConnectionHelper.GetConnectionStringByType(ConnectionStringType.DefaultConnection));

                return await con.QueryFirstOrDefaultAsyncExt<SnapshotModel>
                (
                    "[airdrop].[generateSnapshot]",
                    new
                    {
                        startDate, endDate
                    },
                    commandType: CommandType.StoredProcedure
                );
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, $"{typeof(AirdropRepository)}.{nameof(GenerateSnapshotAsync)} - {{@ExceptionAdditionalData}} - {{StartDate}} - {{EndDate}}", ex.Data, startDate, endDate);
                throw;
            }
        }

        public async Task<bool> IsTwitterHandleExistAsync(string twitterHandle)
        {
            try
            {
                // creates a new instance of SqlConnection based on the connection string provided by _sqlConnectionHelper
                await using var con = new SqlConnection(_sqlConnectionHelper.GetConnectionStringByType(ConnectionStringType.DefaultConnection));

                // The query result overwrites the twitterHandle argument. If the call throws
                // before the assignment, the catch block still logs the handle that was passed in.
                twitterHandle = await con.QueryFirstOrDefaultAsyncExt<string>
                (
                    "[airdrop].[checkerTwitterHandle]",
                    new
                    {
                        twitterHandle
                    },
                    commandType: CommandType.StoredProcedure
                );

                // A null result (no row) and an empty string both give false; any non-empty value,
                // e.g. "abc", gives true.
                return !string.IsNullOrEmpty(twitterHandle);
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, $"{typeof(AirdropRepository)}.{nameof(IsTwitterHandleExistAsync)} - {{@ExceptionAdditionalData}} - {{TwitterHandle}}", ex.Data, twitterHandle);
                throw;
            }
        }
    }
}
