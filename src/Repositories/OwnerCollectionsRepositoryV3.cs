/*
 * Fetches rows for a list of token ids from one database, chosen by the connection string the
 * caller passes. CreateDataTable packs the ids into a one-column DataTable, which is sent to the
 * api_getTokensCSV stored procedure as its dataTable parameter. Any failure is logged together
 * with the ids and comes back as null rather than being thrown.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Threading.Tasks;
using WelbeRex.Core.Infrastructure.BusinessLogic.Contracts.IRepositories.V3;
using WelbeRex.Core.Infrastructure.SQL.Extensions;
using Dapper;
using Microsoft.Extensions.Logging;
using WelbeRex.Core.Infrastructure.Domain.V3.OwnerCollections;

namespace WelbeRex.Core.Infrastructure.SQL.Repositories;

public class OwnerCollectionsRepositoryV3 : IOwnerCollectionsRepositoryV3
{
    private readonly ILogger<OwnerCollectionsRepositoryV3> _logger;

    public OwnerCollectionsRepositoryV3(ILogger<OwnerCollectionsRepositoryV3> logger)
    {
        _logger = logger;
    }

    public async Task<List<OwnerCollectionDataModel>> GetTokensCSV(string connectionString, List<string> tokenIds)
    {
        // This runs before the try, so an exception while building the table is neither caught nor
        // logged here.
        var dataTable = CreateDataTable(tokenIds);
        try
        {
            await using var connection = new SqlConnection(connectionString);
            
            var result = await connection.QueryAsyncExt<OwnerCollectionDataModel>(
                "api_getTokensCSV", new { dataTable }, null, null, CommandType.StoredProcedure);
            
            return result.ToList();
        }
        catch (Exception e)
        {
            _logger.LogError(e,
                "OwnerCollectionsRepositoryV3.GetTokensCSV - {@ExceptionAdditionalData} - {TokenIds}",
                e.Data, tokenIds);
            // Failure returns null, not an empty list, so callers must check for null before using
            // the result.
            return null;
        }
    }
    
    /// <summary>
    /// Adds one row per id in input order and keeps duplicates, so ["a","a"] gives two rows.
    /// </summary>
    private DataTable CreateDataTable(IEnumerable<string> ids)
    {
        var table = new DataTable();
        table.Columns.Add("tokenId", typeof(string));
        foreach (var id in ids)
        {
            table.Rows.Add(id);
        }
        return table;
    }
}
