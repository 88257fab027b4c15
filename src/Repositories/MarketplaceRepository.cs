/*
 * Looks up a single marketplace by its contract address in the default database through a stored
 * procedure. The connection string lookup and connection construction happen before the try, so
 * their exceptions reach the caller. Any failure during the query itself is logged with the
 * address and turned into a null result.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Threading.Tasks;
using WelbeRex.Core.Infrastructure.BusinessLogic.Contracts.IRepositories;
using WelbeRex.Core.Infrastructure.Domain.Enums;
using WelbeRex.Core.Infrastructure.Domain.Marketplaces;
using WelbeRex.Core.Infrastructure.SQL.Contracts;
using WelbeRex.Core.Infrastructure.SQL.Extensions;
using Microsoft.Extensions.Logging;

namespace WelbeRex.Core.Infrastructure.SQL.Repositories
{
    public class MarketplaceRepository : IMarketplaceRepository
    {
        private readonly ISQLConnectionHelper _sqlConnectionHelper;
        private readonly ILogger<MarketplaceRepository> _logger;

        public MarketplaceRepository(ISQLConnectionHelper sqlConnectionHelper, ILogger<MarketplaceRepository> logger)
        {
            _sqlConnectionHelper = sqlConnectionHelper;
            _logger = logger;
        }

        public async Task<Marketplace> GetMarketplaceByContractAddressAsync(string marketplaceContractAddress)
        {
            var connectionString = _sqlConnectionHelper.GetConnectionStringByType(ConnectionStringType.Default);
            await using var connection = new SqlConnection(connectionString);
            try
            {
                // The address is sent exactly as given, so any case or format handling is up to
                // the procedure. If QueryFirstAsyncExt throws, for example because no row matches,
                // the caller gets null, the same as for a database error.
                return await connection.QueryFirstAsyncExt<Marketplace>("api.getMarketplaceByContractAddress", new { marketplaceContractAddress }, commandType: CommandType.StoredProcedure);
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "MarketplaceRepository.GetMarketplaceByContractAddressAsync - {@ExceptionAdditionalData} - {MarketplaceContractAddress}", ex.Data, marketplaceContractAddress);
                return null;
            }            
        }        
    }
}
