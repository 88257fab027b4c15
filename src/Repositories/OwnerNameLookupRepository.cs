/*
 * Looks up owner name records for an address on a platform by calling the [api].[getOwnerName]
 * stored procedure on the default database. The connection string comes from the injected helper.
 * Errors are logged with the address and platform and then rethrown, so callers still see the
 * original exception.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Threading.Tasks;
using WelbeRex.Core.Infrastructure.BusinessLogic.Contracts.IRepositories;
using WelbeRex.Core.Infrastructure.Domain.Enums;
using WelbeRex.Core.Infrastructure.Domain.OwnerNames;
using WelbeRex.Core.Infrastructure.SQL.Contracts;
using WelbeRex.Core.Infrastructure.SQL.Extensions;
using Microsoft.Extensions.Logging;

namespace WelbeRex.Core.Infrastructure.SQL.Repositories;

public class OwnerNameLookupRepository : IOwnerNameLookupRepository
{
    private readonly ISQLConnectionHelper _sqlConnectionHelper;

    private readonly ILogger<OwnerNameLookupRepository> _logger;

    public OwnerNameLookupRepository(ISQLConnectionHelper sqlConnectionHelper, ILogger<OwnerNameLookupRepository> logger)
    {
        _sqlConnectionHelper = sqlConnectionHelper;
        _logger = logger;
    }


    public async Task<IEnumerable<OwnerNameLookup>> GetAllAsync(string address, string platform)
    {
        // The connection is created outside the try, so a failure while fetching the connection
        // string or building the connection is not logged by this method.
        await using var con = new SqlConnection(
            _sqlConnectionHelper.GetConnectionStringByType(ConnectionStringType.Default));
        try
        {
            return await
                con.QueryAsyncExt<OwnerNameLookup>("[api].[getOwnerName]", new {address, platform},
                    null, null, CommandType.StoredProcedure);
        }
        catch (Exception ex)
        {
            _logger.LogError(ex,
                "WelbeRex.Core.Infrastructure.SQL.Repositories.OwnerNameLookupRepository.GetAllAsync - {@ExceptionAdditionalData} - {Address} - {Platform}",
                ex.Data, address, platform);
            // A bare throw keeps the original exception and its stack trace after it has been
            // logged.
            throw;
        }
    }
}
