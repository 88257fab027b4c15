/*
 * Lists every shard connection record from the default database by calling
 * [app].[getAllConnectionStrings] with no parameters. Errors are logged and rethrown rather than
 * replaced with an empty list.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Threading.Tasks;
using WelbeRex.Core.Infrastructure.BusinessLogic.Contracts.IRepositories;
using WelbeRex.Core.Infrastructure.Domain.ConnectionStrings;
using WelbeRex.Core.Infrastructure.Domain.Enums;
using WelbeRex.Core.Infrastructure.SQL.Contracts;
using WelbeRex.Core.Infrastructure.SQL.Extensions;
using Microsoft.Extensions.Logging;

namespace WelbeRex.Core.Infrastructure.SQL.Repositories;

public class ShardRepository : IShardRepository
{
    private readonly ISQLConnectionHelper _sqlConnectionHelper;

    private readonly ILogger<ShardRepository> _logger;

    public ShardRepository(ISQLConnectionHelper sqlConnectionHelper, ILogger<ShardRepository> logger)
    {
        _sqlConnectionHelper = sqlConnectionHelper;
        _logger = logger;
    }

    public async Task<IEnumerable<Shards>> GetAllAsync()
    {
        try
        {
            // This is inside the try, so failures while resolving the default connection string
            // are logged as well.
            await using var con = new SqlConnection(
                _sqlConnectionHelper.GetConnectionStringByType(ConnectionStringType.Default));
            // No parameters are sent, so the procedure alone decides which Shards rows come back.
            return await con.QueryAsyncExt<Shards>("[app].[getAllConnectionStrings]", null, null, null,
                CommandType.StoredProcedure);
        }
        catch (Exception ex)
        {
            _logger.LogError(ex,
                "WelbeRex.Core.Infrastructure.SQL.Repositories.ShardRepository.GetAllAsync - {@ExceptionAdditionalData}",
                ex.Data);
            throw;
        }
    }
}
