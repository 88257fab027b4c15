/*
 * Reads every row of the socialServices table and returns the rows as SocialService objects. The
 * connection string comes from ISQLConnectionHelper and the query runs through QueryAsyncExt. Any
 * failure is logged together with the exception's Data entries and then rethrown unchanged.
 */
using System.Collections.Generic;
using System.Data;
using System.Threading.Tasks;
using WelbeRex.Core.Infrastructure.BusinessLogic.Contracts.IRepositories;
using WelbeRex.Core.Infrastructure.Domain.Enums;
using WelbeRex.Core.Infrastructure.Domain.SocialServices;
using WelbeRex.Core.Infrastructure.SQL.Contracts;
using WelbeRex.Core.Infrastructure.SQL.Extensions;
using Dapper;
using Microsoft.Extensions.Logging;

namespace WelbeRex.Core.Infrastructure.SQL.Repositories
{
    public class SocialServiceRepository : ISocialServiceRepository
    {
        private readonly ISQLConnectionHelper _sqlConnectionHelper;
        private readonly ILogger<SocialServiceRepository> _logger;

        public SocialServiceRepository(ISQLConnectionHelper sqlConnectionHelper, ILogger<SocialServiceRepository> logger)
        {
            this._sqlConnectionHelper = sqlConnectionHelper;
            this._logger = logger;
        }

        public async Task<IEnumerable<SocialService>> GetSocialServicesAsync()
        {
            // The connection is disposed asynchronously when the method exits, and Dapper opens it
            // for the query. The lookup and construction come before the try, so only failures
            // during the query reach the log below.
            await using var con = new System.Data.SqlClient.SqlConnection(this._sqlConnectionHelper.GetConnectionStringByType(ConnectionStringType.SlamXConnection));
            try
            {
                string sql = @"SELECT * from socialServices";

                // AsList returns Dapper's buffered result as a List, so nothing reads from the
                // connection after it is disposed.
                return (await con.QueryAsyncExt<SocialService>(sql: sql, transaction: null, commandType: CommandType.Text)).AsList();
            }
            catch (System.Exception ex)
            {
                // The @ operator logs ex.Data as one structured object. QueryAsyncExt fills it
                // with SqlQuery, SqlConnectionString and the parameter entries.
                this._logger.LogError(ex, "WelbeRex.Core.Infrastructure.SQL.Repositories.SocialServiceRepository.GetSocialServicesAsync - {@ExceptionAdditionalData}", ex.Data);
                throw;
            }
        }
    }
}
