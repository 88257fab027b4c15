/*
 * Reads platform records from the default database through stored procedures, plus a numeric
 * platform id from a shard database the caller chooses. The two public list methods share the
 * private GetAllAsync and differ only by procedure name. The three single-platform lookups all
 * hand PlatformSocial rows to PlatformDetailModelMapper to build one PlatformDetailModel. Every
 * method opens its own connection, logs errors with its inputs and rethrows, so failures always
 * reach the caller.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Threading.Tasks;
using WelbeRex.Core.Infrastructure.BusinessLogic.Contracts.IRepositories;
using WelbeRex.Core.Infrastructure.Domain.Enums;
using WelbeRex.Core.Infrastructure.Domain.Platforms;
using WelbeRex.Core.Infrastructure.SQL.Adapters;
using WelbeRex.Core.Infrastructure.SQL.Contracts;
using WelbeRex.Core.Infrastructure.SQL.Extensions;
using Microsoft.Extensions.Logging;

namespace WelbeRex.Core.Infrastructure.SQL.Repositories;

public class PlatformRepository : IPlatformRepository
{
    private readonly ILogger<PlatformRepository> _logger;

    private readonly ISQLConnectionHelper _sqlConnectionHelper;

    public PlatformRepository(ISQLConnectionHelper sqlConnectionHelper, ILogger<PlatformRepository> logger)
    {
        _sqlConnectionHelper = sqlConnectionHelper;
        _logger = logger;
    }

    /// <summary>
    /// This parameterless GetAllAsync is public. The GetAllAsync(string) overload below is the
    /// private worker that takes a procedure name.
    /// </summary>
    public async Task<IEnumerable<Platform>> GetAllAsync()
    {
        return await GetAllAsync("[api].[getAllPlatforms]");
    }
    /// <summary>
    /// Returns the same Platform row shape as GetAllAsync, but read from
    /// [api].[getAllBlockchainsAndBlockchainDetails] instead.
    /// </summary>
    public async Task<IEnumerable<Platform>> GetBlockchainsAsync()
    {
        return await GetAllAsync("[api].[getAllBlockchainsAndBlockchainDetails]");
    }

    public async Task<PlatformDetailModel> GetByNameAsync(string platformName)
    {
        var connectionString = _sqlConnectionHelper.GetConnectionStringByType(ConnectionStringType.Default);
        await using (var con = new SqlConnection(connectionString))
        {
            // The name is lowercased before the query, so "Ethereum" is sent as "ethereum", and
            // the lowered value is also what gets logged on error. This line runs outside the try,
            // so a null name throws without a log entry.
            platformName = platformName.ToLower();
            try
            {
                var queryResult =
                    await con.QueryAsyncExt<PlatformSocial>("[api].[getPlatformByName]", new {platformName},
                        null, null, CommandType.StoredProcedure);
                // All returned PlatformSocial rows go to the mapper together, and it produces the
                // single PlatformDetailModel that is returned.
                return PlatformDetailModelMapper.Map(queryResult);
            }
            catch (Exception ex)
            {
                _logger.LogError(ex,
                    "WelbeRex.Core.Infrastructure.SQL.Repositories.PlatformRepository.GetByNameAsync - {@ExceptionAdditionalData} - {PlatformName}",
                    ex.Data, platformName);
                throw;
            }
        }
    }

    public async Task<PlatformDetailModel> GetByIdAsync(int platformId)
    {
        var connectionString = _sqlConnectionHelper.GetConnectionStringByType(ConnectionStringType.Default);
        await using (var con = new SqlConnection(connectionString))
        {
            try
            {
                var queryResult =
                    await con.QueryAsyncExt<PlatformSocial>("[api].[getPlatformById]", new {platformId},
                        null, null, CommandType.StoredProcedure);
                return PlatformDetailModelMapper.Map(queryResult);
            }
            catch (Exception ex)
            {
                _logger.LogError(ex,
                    "WelbeRex.Core.Infrastructure.SQL.Repositories.PlatformRepository.GetByIdAsync - {@ExceptionAdditionalData} - {PlatformId}",
                    ex.Data, platformId);
                throw;
            }
        }
    }

    /// <summary>
    /// Unlike GetByNameAsync, the name is sent as given rather than lowercased, and the procedure
    /// lives in the [app] schema.
    /// </summary>
    public async Task<PlatformDetailModel> GetPlatformSymbolByNameAsync(string platform)
    {
        var connectionString = _sqlConnectionHelper.GetConnectionStringByType(ConnectionStringType.Default);
        await using (var con = new SqlConnection(connectionString))
        {
            try
            {
                var queryResult =
                    await con.QueryAsyncExt<PlatformSocial>("[app].[getPlatformSymbol]", new {platform},
                        null, null, CommandType.StoredProcedure);
                return PlatformDetailModelMapper.Map(queryResult);
            }
            catch (Exception ex)
            {
                _logger.LogError(ex,
                    "WelbeRex.Core.Infrastructure.SQL.Repositories.PlatformRepository.GetPlatformSymbolByNameAsync - {@ExceptionAdditionalData} - {platform}",
                    ex.Data, platform);
                throw;
            }
        }
    }

    /// <summary>
    /// Shared by GetAllAsync and GetBlockchainsAsync. query is a stored procedure name, and it is
    /// called with no parameters.
    /// </summary>
    private async Task<IEnumerable<Platform>> GetAllAsync(string query)
    {
        await using var con = new SqlConnection(
            _sqlConnectionHelper.GetConnectionStringByType(ConnectionStringType.Default));
        try
        {
            return await con.QueryAsyncExt<Platform>(query, null, null, null, CommandType.StoredProcedure);
        }
        catch (Exception ex)
        {
            _logger.LogError(ex,
                "WelbeRex.Core.Infrastructure.SQL.Repositories.PlatformRepository.GetAllAsync - {@ExceptionAdditionalData}",
                ex.Data);
            throw;
        }
    }
    
    
    /// <summary>
    /// Reads the procedure's RETURN value rather than a result set. It uses a plain SqlCommand
    /// because that value only comes back through a ReturnValue parameter.
    /// </summary>
    public async Task<int> GetShardPlatformIDByName(string connectionString, string platformName)
    {
        try
        {
            await using var con = new SqlConnection(connectionString);
            // A raw SqlCommand needs the connection opened explicitly before it can run.
            await con.OpenAsync();
            using (var command =
                         new SqlCommand("[crawler].[getPlatformIDByName]", con))
            {
                command.CommandType = CommandType.StoredProcedure;
                command.Parameters.AddWithValue("@PLATFORM", platformName);
                var returnParameter = command.Parameters.Add("@ReturnVal", SqlDbType.Int);
                returnParameter.Direction = ParameterDirection.ReturnValue;

                // ReturnVal is filled only after the command has run, so its Value is read after
                // this call.
                await command.ExecuteNonQueryAsync();

                // SQL Server return values are always integers, and a procedure with no explicit
                // RETURN yields 0.
                return (int) returnParameter.Value;
            }
        }
        catch (Exception ex)
        {
            _logger.LogError(ex,
                "WelbeRex.Core.Infrastructure.SQL.Repositories.PlatformRepository.GetShardPlatformIDByName - {@ExceptionAdditionalData}",
                ex.Data);
            throw;
        }
    }
    
}
