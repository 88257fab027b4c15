/*
 * Reads token transfer history three ways: by collection within a time window with paging, by
 * collection and a single token, and by wallet owner on a platform. The two collection methods
 * take both the connection string and the product path from a CollectionWithAddressModel, sending
 * its CollectionId as productPath. The wallet method takes a raw connection string instead. Each
 * method opens its own connection and turns the rows into a List. On any exception it logs the
 * inputs and returns null, so callers must check for null.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Threading.Tasks;
using WelbeRex.Core.Infrastructure.BusinessLogic.Contracts.IRepositories.V3;
using WelbeRex.Core.Infrastructure.Domain.Blockchains;
using WelbeRex.Core.Infrastructure.Domain.Collections;
using WelbeRex.Core.Infrastructure.Domain.Enums;
using WelbeRex.Core.Infrastructure.Domain.Tokens;
using WelbeRex.Core.Infrastructure.Domain.V3.Blockchains;
using WelbeRex.Core.Infrastructure.Domain.V3.LogSales;
using WelbeRex.Core.Infrastructure.SQL.Extensions;
using Microsoft.Extensions.Logging;

namespace WelbeRex.Core.Infrastructure.SQL.Repositories
{
    public class LogTransfersRepositoryV3 : ILogTransfersRepositoryV3
    {
        private readonly ILogger<LogTransfersRepositoryV3> _logger;

        public LogTransfersRepositoryV3(ILogger<LogTransfersRepositoryV3> logger)
        {
            _logger = logger;
        }

        /// <summary>
        /// limit and offset page through the transfers between startAt and endAt. All four values
        /// go to the procedure unchecked, so ordering and bounds are whatever the procedure
        /// applies.
        /// </summary>
        public async Task<List<TokenTransferModel>> GetTokenTransfersByCollectionByTime(CollectionWithAddressModel collectionConfiguration, int limit, int offset, DateTime startAt, DateTime endAt)
        {
            try
            {
                await using var connection = new SqlConnection(collectionConfiguration.ConnectionString);
                var rows = await connection.QueryAsyncExt<TokenTransferModel>("[api].[getTokenTransfersByCollectionByTime]", new { productPath = collectionConfiguration.CollectionId, startAt, endAt, limit, offset }, commandType: CommandType.StoredProcedure);
                return rows.ToList();
            }
            catch (Exception ex)
            {
                // The log placeholder names differ from the arguments. ProductPaths holds the
                // collection id and OffsetAt holds the integer offset, so log searches must use
                // these names.
                _logger.LogError(ex, "LogTransfersRepositoryV3.GetTokenTransfersByCollectionByTime - {@ExceptionAdditionalData} - {ProductPaths} - {Limit} - {OffsetAt} - {StartAt} - {EndAt}", ex.Data, collectionConfiguration.CollectionId, limit, offset, startAt, endAt);
                return null;
            }
        }
        
        public async Task<List<TokenTransferModel>> GetTokenTransfersByCollectionAndToken(CollectionWithAddressModel collectionConfiguration, string tokenId, string address)
        {
            try
            {
                await using var connection = new SqlConnection(collectionConfiguration.ConnectionString);
                // address goes to the procedure as a parameter, but it is not included in the
                // error log below.
                var rows = await connection.QueryAsyncExt<TokenTransferModel>("[api].[getTokenTransfers]", new { productPath = collectionConfiguration.CollectionId, tokenId, address }, commandType: CommandType.StoredProcedure);
                var transfers = rows.ToList();
                // Every row from this procedure has PlatformId set from the configuration,
                // overwriting any value mapped from the result set. The other two methods leave
                // PlatformId as mapped.
                transfers.ForEach(x => x.PlatformId = collectionConfiguration.PlatformId);
                return transfers;
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "LogTransfersRepositoryV3.GetTokenTransfersByCollectionAndToken - {@ExceptionAdditionalData} - {ProductPaths} - {TokenId}", ex.Data, collectionConfiguration.CollectionId, tokenId);
                return null;
            }
        }

        /// <summary>
        /// The parameter order differs from the collection methods: the connection string comes
        /// last, and no collection configuration is involved.
        /// </summary>
        public async Task<List<BlockchainWalletTransferModel>> GetTransfersByBlockchainIdAndWalletAddress(string platform, string ownerAddress, string connectionString)
        {
            try
            {
                await using var connection = new SqlConnection(connectionString);
                var rows = await connection.QueryAsyncExt<BlockchainWalletTransferModel>("[api].getTokenTransfersByOwnerAddress", new { platform, ownerAddress }, commandType: CommandType.StoredProcedure);
                return rows.ToList();
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "LogTransfersRepositoryV3.GetTransfersByBlockchainIdAndWalletAddress - {@ExceptionAdditionalData} - {Platform} - {OwnerAddress}", ex.Data, platform, ownerAddress);
                return null;
            }
        }        
    }
}
