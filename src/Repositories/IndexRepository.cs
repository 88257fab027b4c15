/*
 * Loads the list of available market indexes from the default database through a stored procedure.
 * The public method only names the procedure and hands off to a private helper, which opens the
 * connection and runs the query. Unlike the other repositories in this layer, the helper logs a
 * failure and then rethrows it instead of returning null or an empty list.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Threading.Tasks;
using WelbeRex.Core.Infrastructure.BusinessLogic.Contracts.IRepositories;
using WelbeRex.Core.Infrastructure.Domain.Enums;
using WelbeRex.Core.Infrastructure.Domain.NftIndexes;
using WelbeRex.Core.Infrastructure.SQL.Contracts;
using WelbeRex.Core.Infrastructure.SQL.Extensions;
using Dapper;
using Microsoft.Extensions.Logging;
using Index = WelbeRex.Core.Infrastructure.Domain.NftIndexes.Index;

namespace WelbeRex.Core.Infrastructure.SQL.Repositories
{
    public class IndexRepository : IIndexRepository
    {
        private readonly ISQLConnectionHelper _sqlConnectionHelper;
        private readonly ILogger<IndexRepository> _logger;

        public IndexRepository(ISQLConnectionHelper sqlConnectionHelper, ILogger<IndexRepository> logger)
        {
            _sqlConnectionHelper = sqlConnectionHelper;
            _logger = logger;
        }

        public async Task<IEnumerable<Index>> GetAllAsync()
        {
            return await GetAllAsync("[api].[getAvailableIndexes]");
        }

        /// <summary>
        /// The CommandType makes the server treat query as a stored procedure name, so plain SQL
        /// text passed here would not run as a query. The return type is declared nullable, unlike
        /// the public wrapper, and the result is passed through as received.
        /// </summary>
        private async Task<IEnumerable<Index>?> GetAllAsync(string query)
        {
            await using var con = new SqlConnection(_sqlConnectionHelper.GetConnectionStringByType(ConnectionStringType.Default));
            try
            {
                return await con.QueryAsyncExt<Index>(query, commandType: CommandType.StoredProcedure);
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "WelbeRex.Core.Infrastructure.SQL.Repositories.IndexRepository.GetAllAsync - {@ExceptionAdditionalData}", ex.Data);
                // A bare throw keeps the original stack trace, so callers see the database
                // exception itself after it has been logged.
                throw;
            }
        }
    }
}
