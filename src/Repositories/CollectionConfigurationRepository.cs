/*
 * Reads collection settings and analytics rows from SQL Server by running one stored procedure per
 * method through query extension helpers. Each call opens its own SqlConnection, awaits the query
 * inside an `await using` block and disposes the connection when the block exits, so calls share
 * no state beyond the injected connection helper and logger. The first five methods build their
 * connection from the helper's Default connection string and rethrow after logging. The later
 * methods take a caller-supplied connection string and, on failure, log and return an empty list
 * or an empty model instead of throwing.
 */
namespace WelbeRex.Core.Infrastructure.SQL.Repositories
{
    using BusinessLogic.Contracts.IRepositories;
    using Domain.Collections;
    using Domain.Enums;
    using Extensions;
    using Microsoft.Extensions.Logging;
    using SQL.Contracts;
    using System;
    using System.Collections.Generic;
    using System.Data;
    using System.Data.SqlClient;
    using System.Linq;
    using System.Threading.Tasks;

    public class CollectionConfigurationRepository : ICollectionConfigurationRepository
    {

        /// <summary>
        /// Resolves the connection string on every call. Only the methods that use the Default
        /// connection read it; the CSV and market-cap methods ignore it in favour of their
        /// connectionString argument.
        /// </summary>
        private readonly ISQLConnectionHelper _sqlConnectionHelper;
        private readonly ILogger<CollectionConfigurationRepository> _logger;

        public CollectionConfigurationRepository(ISQLConnectionHelper sqlConnectionHelper, ILogger<CollectionConfigurationRepository> logger)
        {
            _sqlConnectionHelper = sqlConnectionHelper;
            _logger = logger;
        }

        public async Task<CollectionConfigurations> GetByProductPathAsync(string productPath)
        {
            // Delegates to the three-argument overload with isShow and isEnabled both null, so
            // those procedure parameters are sent as null and only productPath carries a value.
            return await GetByProductPathAsync(productPath, null, null);
        }

        public async Task<CollectionConfigurations> GetByProductPathAsync(string productPath, bool? isShow, bool? isEnabled)
        {
            try
            {
                // The `return await` inside the `await using` block matters: the query finishes
                // before the connection is disposed. Returning the unawaited task would dispose
                // the connection while the query might still be running.
                await using (SqlConnection con = new SqlConnection(_sqlConnectionHelper.GetConnectionStringByType(ConnectionStringType.Default)))
                {
                    // The anonymous object's property names become the procedure's parameter
                    // names, so renaming productPath, isShow or isEnabled here changes what the
                    // procedure receives.
                    return await con.QueryFirstOrDefaultAsyncExt<CollectionConfigurations>(sql: "[api].[collectionDetails]",
                        param: new { productPath, isShow, isEnabled },
                        commandType: CommandType.StoredProcedure
                    );
                }
            }
            catch (Exception ex)
            {
                // The `$` string fills in the class and method names when the string is built. The
                // doubled braces become single-brace placeholders such as {ProductPaths}, which
                // the logger fills in order from the trailing arguments: ex.Data, productPath,
                // isShow, isEnabled. The @ prefix asks for ex.Data to be destructured rather than
                // logged with ToString.
                _logger.LogError(ex, $"WelbeRex.Core.Infrastructure.SQL.Repositories.{nameof(CollectionConfigurationRepository)}.{nameof(GetByProductPathAsync)} - {{@ExceptionAdditionalData}} - {{ProductPaths}} - {{IsShow}} - {{IsEnabled}}",
                    ex.Data, productPath, isShow, isEnabled);

                // A bare `throw` rethrows with the original stack trace, so callers see the
                // database exception itself after it has been logged.
                throw;
            }
        }

        public async Task<IEnumerable<CollectionConfigurations>> GetAllPaginatedAsync(CollectionConfigurationParameters collectionConfigurationParameters)
        {
            try
            {
                await using (SqlConnection con = new SqlConnection(_sqlConnectionHelper.GetConnectionStringByType(ConnectionStringType.Default)))
                {
                    // The parameters object is passed whole, so every public property on it
                    // becomes a stored-procedure parameter. Adding a property means the procedure
                    // must accept a parameter of that name.
                    return await con.QueryAsyncExt<CollectionConfigurations>(sql: "[app].[CollectionsPaginated]",
                        param: collectionConfigurationParameters,
                        commandType: CommandType.StoredProcedure
                    );
                }
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, $"WelbeRex.Core.Infrastructure.SQL.Repositories.{nameof(CollectionConfigurationRepository)}.{nameof(GetAllPaginatedAsync)} - {{@ExceptionAdditionalData}} - {{@CollectionConfigurationParameters}}",
                    ex.Data, collectionConfigurationParameters);

                throw;
            }
        }

        public async Task<string> GetProductPathByContractAddressAndPlatform(string address, string platform)
        {
            try
            {
                await using (SqlConnection con = new SqlConnection(_sqlConnectionHelper.GetConnectionStringByType(ConnectionStringType.Default)))
                {
                    return await con.QueryFirstOrDefaultAsyncExt<string>(
                        sql: "[crawler].[getProductPathFromContractAddress]",
                        param: new { address, platform },
                        commandType: CommandType.StoredProcedure
                    );
                }
            }
            catch (Exception ex)
            {
                // Logs address and platform together as one destructured anonymous object in the
                // single {@CollectionConfigurationParameters} slot.
                _logger.LogError(ex, $"WelbeRex.Core.Infrastructure.SQL.Repositories.{nameof(CollectionConfigurationRepository)}.{nameof(GetProductPathByContractAddressAndPlatform)} - {{@ExceptionAdditionalData}} - {{@CollectionConfigurationParameters}}",
                    ex.Data, new { address, platform });

                throw;
            }
        }

        /// <summary>
        /// Always sends isShow as true. Both filters are optional and default to null when omitted.
        /// </summary>
        public async Task<IEnumerable<CollectionConfigurations>> GetAllShownCollectionsAsync(int? databaseTypeId = default, string platform = null)
        {
            try
            {
                await using (SqlConnection con = new SqlConnection(_sqlConnectionHelper.GetConnectionStringByType(ConnectionStringType.Default)))
                {
                    // A 120-second command timeout replaces the provider default for this query
                    // only.
                    return await con.QueryAsyncExt<CollectionConfigurations>(sql: "[app].[isShowCollections]",
                        param: new { isShow = true, databaseTypeId, platform },
                        commandType: CommandType.StoredProcedure,
                        commandTimeout: 120
                    );
                }
            }
            catch (Exception ex)
            {
                // Only ex.Data is logged here; the databaseTypeId and platform values are not part
                // of the log entry.
                _logger.LogError(ex, $"WelbeRex.Core.Infrastructure.SQL.Repositories.{nameof(CollectionConfigurationRepository)}.{nameof(GetAllShownCollectionsAsync)} - {{@ExceptionAdditionalData}}",
                    ex.Data);

                throw;
            }
        }

        /// <summary>
        /// offset and limit are passed unchanged for the procedure to page with. isShow defaults to
        /// true here, unlike GetByProductPathAsync, whose short overload sends null.
        /// </summary>
        public async Task<IEnumerable<CollectionContractAddressDetails>> GetContractAddressDetailsAsync(int offset, int limit,
            string platform = null, string contractAddress = null, string productPath = null,
            int? databaseTypeId = default, bool? isShow = true)
        {
            try
            {
                await using (SqlConnection con = new SqlConnection(_sqlConnectionHelper.GetConnectionStringByType(ConnectionStringType.Default)))
                {
                    return await con.QueryAsyncExt<CollectionContractAddressDetails>(sql: "[app].[getContractAddressDetails]",
                        param: new { platform, contractAddress, productPath, offset, limit, databaseTypeId, isShow },
                        commandType: CommandType.StoredProcedure,
                        commandTimeout: 120
                    );
                }
            }
            catch (Exception ex)
            {
                // Logs the same seven values that were sent as parameters, bundled into one
                // object, so a failed call can be reproduced from the log entry.
                _logger.LogError(ex, $"WelbeRex.Core.Infrastructure.SQL.Repositories.{nameof(CollectionConfigurationRepository)}.{nameof(GetContractAddressDetailsAsync)} - {{@ExceptionAdditionalData}} - {{@ConfigurationParameters}}",
                    ex.Data, new { platform, contractAddress, productPath, offset, limit, databaseTypeId, isShow });

                throw;
            }
        }

        /// <summary>
        /// Connects with the caller's connection string instead of the helper's. The procedure name
        /// has no schema, so SQL Server resolves it against the connection's default schema.
        /// </summary>
        public async Task<IEnumerable<MarketCapOvertimeModel>> GetMarketCapOvertimeAsync(string connectionString, string interval)
        {
            try
            {
                await using (var con = new SqlConnection(connectionString))
                {
                    return await con.QueryAsyncExt<MarketCapOvertimeModel>(sql: "[api_getMarketCapOverTime]",
                        param: new { interval },
                        commandType: CommandType.StoredProcedure
                    );
                }
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, $"WelbeRex.Core.Infrastructure.SQL.Repositories.{nameof(CollectionConfigurationRepository)}.GetMarketCapOvertime - {{@ExceptionAdditionalData}} - {{Interval}}",
                    ex.Data, interval);

                // Unlike the CSV methods that follow, this one rethrows, so a caller can tell a
                // failure apart from an empty history.
                throw;
            }
        }

        /// <summary>
        /// The result is materialized into a List while the connection is still open. On any
        /// exception the method returns an empty list, so an empty result means either no rows or a
        /// failure that has already been logged.
        /// </summary>
        public async Task<List<CollectionTopSetsCSVModel>> GetTopSetsCSVAsync(string connectionString, int start, int number)
        {
            try
            {
                await using (var connection = new SqlConnection(connectionString))
                {
                    var sets = await connection.QueryAsyncExt<CollectionTopSetsCSVModel>(sql: "api_getTopSetsCSV",
                        param: new { start, number },
                        commandType: CommandType.StoredProcedure
                    );

                    return sets.ToList();
                }
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, $"{nameof(CollectionConfigurationRepository)}.{nameof(GetTopSetsCSVAsync)} - {{@ExceptionAdditionalData}} - {{Start}} - {{Number}}",
                    ex.Data, start, number);

                return new List<CollectionTopSetsCSVModel>();
            }
        }

        /// <summary>
        /// Same contract as GetTopSetsCSVAsync: a list of rows on success, or an empty list after
        /// logging on failure.
        /// </summary>
        public async Task<List<CollectionTopSeriesCSVModel>> GetTopSeriesCSVAsync(string connectionString, int start, int number)
        {
            try
            {
                await using (var connection = new SqlConnection(connectionString))
                {
                    var series = await connection.QueryAsyncExt<CollectionTopSeriesCSVModel>(sql: "api_getTopSeriesCSV",
                        param: new { start, number },
                        commandType: CommandType.StoredProcedure
                    );

                    return series.ToList();
                }
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, $"{nameof(CollectionConfigurationRepository)}.{nameof(GetTopSeriesCSVAsync)} - {{@ExceptionAdditionalData}} - {{Start}} - {{Number}}",
                    ex.Data, start, number);

                return new List<CollectionTopSeriesCSVModel>();
            }
        }

        public async Task<CollectionTopPrimarySetItemsModel> GetTopPrimarySetItemsCSVAsync(string connectionString, int start, int number)
        {
            try
            {
                var data = new CollectionTopPrimarySetItemsModel();

                await using (var connection = new SqlConnection(connectionString))
                {
                    // The procedure returns two result sets that must be read in order. The first
                    // holds the item rows and the second holds a single labels row; reading them
                    // out of order would map the wrong columns.
                    using (var reader = await connection.QueryMultipleAsyncExt(sql: "api_getTopPrimarySetItemsCSV", param: new { start, number }, commandType: CommandType.StoredProcedure))
                    {
                        // The `true` argument buffers the rows in memory, and ToList copies them
                        // before the reader and connection are disposed.
                        data.Data = reader.Read<CollectionTopPrimaryItemsCSVModel>(true).ToList();
                        // FirstOrDefault yields null if the labels result set has no row. The
                        // property reads below would then throw a NullReferenceException, which
                        // the catch turns into an empty model, discarding the item rows already
                        // read.
                        CollectionTopPrimarySetItemsModelLabels labels = reader.Read<CollectionTopPrimarySetItemsModelLabels>(true).FirstOrDefault();
                        data.PrimarySetItemsLabel = labels.PrimarySetItemLabel;
                        data.TopPrimarySetItemsLabel = labels.TopPrimarySetItemsLabel;
                    }
                }

                // The returned model is fully populated; nothing in it refers back to the disposed
                // reader or connection.
                return data;
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, $"{nameof(CollectionConfigurationRepository)}.{nameof(GetTopPrimarySetItemsCSVAsync)} - {{@ExceptionAdditionalData}} - {{Start}} - {{Number}}",
                    ex.Data, start, number);

                // Returns a new model rather than the partly filled one, so callers never receive
                // rows paired with missing labels.
                return new CollectionTopPrimarySetItemsModel();
            }
        }

        public async Task<CollectionGetTopNamesModel> GetTopNamesAsync(string connectionString, int start, int number)
        {
            try
            {
                CollectionGetTopNamesModel data = new CollectionGetTopNamesModel();
                await using (var connection = new SqlConnection(connectionString))
                {
                    // Follows the same two-result-set order as GetTopPrimarySetItemsCSVAsync: name
                    // rows first, then one row of labels.
                    using (var reader = await connection.QueryMultipleAsyncExt(sql: "api_getTopNamesCSV",
                        param: new { start, number },
                        commandType: CommandType.StoredProcedure
                    ))
                    {
                        data.Data = reader.Read<CollectionTopNamesModel>(true).ToList();
                        // As above, an empty labels set makes labels null, and the next line
                        // throws into the catch, which returns an empty model.
                        CollectionTopNamesModelLabels labels = reader.Read<CollectionTopNamesModelLabels>(true).FirstOrDefault();
                        data.NameLabel = labels.NameLabel;
                        data.TopNamesLabel = labels.TopNamesLabel;
                    }
                }

                return data;
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, $"{nameof(CollectionConfigurationRepository)}.{nameof(GetTopNamesAsync)} - {{@ExceptionAdditionalData}} - {{Start}} - {{Number}}",
                    ex.Data, start, number);

                return new CollectionGetTopNamesModel();
            }
        }

        /// <summary>
        /// Single result set, with the same empty-list-on-failure contract as GetTopSetsCSVAsync
        /// and GetTopSeriesCSVAsync.
        /// </summary>
        public async Task<List<CollectionTopOwnerModel>> GetTopOwnersAsync(string connectionString, int start, int number)
        {
            try
            {
                await using (var connection = new SqlConnection(connectionString))
                {
                    var owners = await connection.QueryAsyncExt<CollectionTopOwnerModel>(sql: "api_getTopOwnersCSV",
                        param: new { start, number },
                        commandType: CommandType.StoredProcedure
                    );
                    return owners.ToList();
                }
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, $"{nameof(CollectionConfigurationRepository)}.{nameof(GetTopOwnersAsync)} - {{@ExceptionAdditionalData}} - {{Start}} - {{Number}}",
                    ex.Data, start, number);

                return new List<CollectionTopOwnerModel>();
            }
        }

        public async Task<CollectionConfigurationByPath> GetCollectionConfigurationByPathAsync(string connectionString, string productPath)
        {
            // Starts as null so that both the no-row case and the exception path reach the final
            // coalescing return.
            CollectionConfigurationByPath result = null;

            try
            {
                await using (var connection = new SqlConnection(connectionString))
                {
                    result = await connection.QueryFirstOrDefaultAsyncExt<CollectionConfigurationByPath>(sql: "[api].[getProductConfigByPath]",
                        param: new { productPath },
                        commandType: CommandType.StoredProcedure
                    );
                }
            }
            catch (Exception ex)
            {
                // The exception is logged and swallowed here; execution falls through to the
                // return below instead of rethrowing.
                _logger.LogError(ex, $"{nameof(CollectionConfigurationRepository)}.{nameof(GetCollectionConfigurationByPathAsync)} - {{@ExceptionAdditionalData}} - {{ProductPath}}",
                    ex.Data, productPath);
            }

            // Never returns null. When no row matched or the query failed, a new default instance
            // is returned, so callers can't tell those cases apart from the result alone.
            return result ?? new CollectionConfigurationByPath();
        }
    }
}
