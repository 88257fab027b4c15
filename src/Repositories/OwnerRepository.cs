/*
 * Reads owner and top-token data from a database whose connection string the caller supplies, so
 * one instance can serve any shard. Each method opens its own connection, calls one stored
 * procedure and shapes the rows. Failures are logged with the inputs and replaced by an empty
 * model or an empty list, so none of these methods throws to its caller.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Threading.Tasks;
using WelbeRex.Core.Infrastructure.BusinessLogic.Contracts.IRepositories;
using WelbeRex.Core.Infrastructure.SQL.Extensions;
using Microsoft.Extensions.Logging;
using WelbeRex.Core.Infrastructure.Domain.V3.Owners;

namespace WelbeRex.Core.Infrastructure.SQL.Repositories;

public class OwnerRepository : IOwnerRepository
{
    private readonly ILogger<OwnerRepository> _logger;

    public OwnerRepository(ILogger<OwnerRepository> logger)
    {
        _logger = logger;
    }
    
    public async Task<OwnerCSVModel> GetOwnerCSVAsync(string connectionString, string address)
    {
        try
        {
            await using var connection = new SqlConnection(connectionString);
            
            var result = await connection.QueryAsyncExt<OwnerCSVModel>(
                "api_getOwnerCSV",
                new {address},
                null,
                null,
                CommandType.StoredProcedure);
            
            // Only the first row is kept, and null comes back when the procedure returns no rows.
            // A failure instead gives an empty OwnerCSVModel, so callers can meet two different
            // "nothing" values.
            return result.FirstOrDefault();
        }
        catch (Exception e)
        {
            _logger.LogError(e,
                "OwnerRepository.GetOwnerCSVAsync - {@ExceptionAdditionalData} - {Address}",
                e.Data, address);
            return new OwnerCSVModel();
        }
    }

    /// <summary>
    /// fetchDataType is passed through unchanged as the procedure's interval parameter, and this
    /// method does not check its value.
    /// </summary>
    public async Task<List<OwnerCSVOvertimeModel>> GetOwnerCSVOvertimeAsync(string connectionString, string address, string fetchDataType)
    {
        try
        {
            await using var connection = new SqlConnection(connectionString);
            
            var result = await connection.QueryAsyncExt<OwnerCSVOvertimeModel>(
                "api_getOwnerCSVOverTime",
                new {address, interval = fetchDataType },
                null,
                null,
                CommandType.StoredProcedure);
            
            return result.ToList();
        }
        catch (Exception e)
        {
            _logger.LogError(e,
                "OwnerRepository.GetOwnerCSVOvertimeAsync - {@ExceptionAdditionalData} - {Address} - {FetchDataType}",
                e.Data, address, fetchDataType);
            // An empty list on failure looks the same to callers as an address with no history.
            return new List<OwnerCSVOvertimeModel>();
        }
    }
    
    /// <summary>
    /// start and number are sent as the procedure's start and num parameters, so any paging they
    /// imply is decided in the procedure. series and setName are passed as given.
    /// </summary>
    public async Task<List<OwnerTopTokensCSVModel>> GetTopTokensCSVAsync(string connectionString, int start, int number, string series, string setName)
    {
        try
        {
            await using var connection = new SqlConnection(connectionString);
            
            var result = await connection.QueryAsyncExt<OwnerTopTokensCSVModel>(
                "api_getTopTokensCSV",
                new { start, num = number, series, setName },
                null,
                null,
                CommandType.StoredProcedure);
            
            return result.ToList();
        }
        catch (Exception e)
        {
            _logger.LogError(e,
                "OwnerRepository.GetTopTokensCSVAsync - {@ExceptionAdditionalData} - {Start} - {Number} - {Series} - {SetName}",
                e.Data, start, number, series, setName);
            return new List<OwnerTopTokensCSVModel>();
        }
    }
}
