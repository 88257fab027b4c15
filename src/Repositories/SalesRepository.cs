/*
 * Loads the sales of one token from the collection's own database. The connection string,
 * collection id and platform id all come from the configuration passed in. Rows from
 * [web].[getTokenSales] are tagged with the configuration's platform id, and any failure is logged
 * and returned as an empty list.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Threading.Tasks;
using WelbeRex.Core.Infrastructure.BusinessLogic.Contracts.IRepositories.V3;
using WelbeRex.Core.Infrastructure.Domain.Collections;
using WelbeRex.Core.Infrastructure.Domain.Tokens;
using WelbeRex.Core.Infrastructure.SQL.Extensions;
using Microsoft.Extensions.Logging;

namespace WelbeRex.Core.Infrastructure.SQL.Repositories;

public class SalesRepository : ISalesRepository
{
    private readonly ILogger<SalesRepository> _logger;

    public SalesRepository(ILogger<SalesRepository> logger)
    {
        _logger = logger;
    }

    public async Task<List<TokenSaleModel>> GetTokenSalesAsync(CollectionWithAddressModel collectionConfiguration,
        string tokenId, string address)
    {
        try
        {
            await using var connection = new SqlConnection(collectionConfiguration.ConnectionString);

            // CollectionId is sent as the procedure's productPath parameter, alongside tokenId and
            // address.
            var result = await connection.QueryAsyncExt<TokenSaleModel>(
                "[web].[getTokenSales]",
                new {productPath = collectionConfiguration.CollectionId, tokenId, address},
                null,
                null,
                CommandType.StoredProcedure);
            var sales = result.ToList();
            // PlatformId is set here from the configuration, not from the query, so every returned
            // sale carries the platform of the database it was read from.
            sales.ForEach(x => x.PlatformId = collectionConfiguration.PlatformId);
            return sales;
        }
        catch (Exception e)
        {
            _logger.LogError(e,
                "SalesRepository.GetTokenSalesAsync - {@ExceptionAdditionalData} - {ProductPaths} - {TokenId}",
                e.Data, collectionConfiguration.CollectionId, tokenId);
            return new List<TokenSaleModel>();
        }
    }
}
