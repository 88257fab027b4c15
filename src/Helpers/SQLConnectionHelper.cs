/*
 * Resolves the database connection string for a ConnectionStringType, and only SlamXConnection is
 * handled. For that type it reads the "SlamXConnection" configuration value. If configuration is
 * absent, the read throws, or the value is blank, it uses a built-in string instead and logs an
 * error with the host environment name. Any other type returns an empty string.
 */
using System;
using WelbeRex.Core.Infrastructure.Domain.Helpers;
using WelbeRex.Core.Infrastructure.Domain.Enums;
using WelbeRex.Core.Infrastructure.SQL.Contracts;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;

namespace WelbeRex.Core.Infrastructure.SQL.Helpers
{
    public class SQLConnectionHelper : ISQLConnectionHelper
    {
        private readonly IHostEnvironment _hostEnvironment;
        private readonly ILogger<SQLConnectionHelper> _logger;

        public SQLConnectionHelper(IHostEnvironment hostEnvironment,
                                   ILogger<SQLConnectionHelper> logger)
        {
            _hostEnvironment = hostEnvironment;
            _logger = logger;
        }

        public string GetConnectionStringByType(ConnectionStringType connectionStringType)
        {
            string connectionString = String.Empty;

            if (connectionStringType == ConnectionStringType.SlamXConnection)
            {
                // A failure while reading configuration is logged and swallowed, so the fallback
                // below still applies.
                try
                {                   
                    if (ConfigurationHelper.Configuration != null)
                    {
                        connectionString = ConfigurationHelper.GetConfigValue("SlamXConnection");
                    }
                }
                catch (Exception ex)
                {
                    _logger.LogError(ex, "WelbeRex.Core.Infrastructure.SQL.Helpers.SQLConnectionHelper.GetConnectionStringByType - {EnvironmentName}", _hostEnvironment.EnvironmentName);
                }

                // This also covers a null ConfigurationHelper.Configuration, where the read was
                // skipped and String.Empty remains. A null, empty or whitespace-only configured
                // value counts as missing too.
                if (String.IsNullOrWhiteSpace(connectionString))
                {
                    connectionString = "data source=sqlserver.example;initial catalog=slamx;user id=<user>;password=<password>;Connection Timeout=15";

                    _logger.LogError("WelbeRex.Core.Infrastructure.SQL.Helpers.SQLConnectionHelper.GetConnectionStringByType - Couldn't get the connection string from AWS Parameter Store - {EnvironmentName}", _hostEnvironment.EnvironmentName);
                }
            }

            return connectionString;
        }

    }
}
