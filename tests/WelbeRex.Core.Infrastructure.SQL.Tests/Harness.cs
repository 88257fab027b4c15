/*
 * Test harness: wires the library as a host does (generic host, Autofac, the module, the
 * SlamXConnection setting pointed at the SQL Server stand-in's test database) and reaches the
 * stand-in's MariaDB directly so that each test can lay its own rows.
 */
using System.Collections.Concurrent;
using Autofac;
using Autofac.Extensions.DependencyInjection;
using Dapper;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;
using MySqlConnector;
using WelbeRex.Core.Infrastructure.Domain.Helpers;
using WelbeRex.Core.Infrastructure.SQL.Configuration;

[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace WelbeRex.Core.Infrastructure.SQL.Tests;

public static class Harness
{
    static readonly string Port = Environment.GetEnvironmentVariable("STANDIN_PORT") ?? "1433";

    public static string ConnectionString(string database = "slamx_test") =>
        $"Data Source=127.0.0.1,{Port};Initial Catalog={database};User ID=tester;Password=unused;Connect Timeout=10";

    public static readonly LogSink Log = new();

    static readonly IHost Host = Microsoft.Extensions.Hosting.Host.CreateDefaultBuilder()
        .UseServiceProviderFactory(new AutofacServiceProviderFactory())
        .ConfigureContainer<ContainerBuilder>(builder => builder.RegisterModule<CoreInfrastructureSQLAutofacModule>())
        .ConfigureAppConfiguration(config => config.AddInMemoryCollection(new Dictionary<string, string?> { ["SlamXConnection"] = ConnectionString() }))
        .ConfigureLogging(logging => logging.ClearProviders().AddProvider(Log))
        .Build();

    /// <summary>Resolves a repository from the module, with the host's configuration in place.</summary>
    public static T Resolve<T>() where T : notnull
    {
        ConfigurationHelper.Configuration = Host.Services.GetRequiredService<IConfiguration>();
        return Host.Services.GetRequiredService<T>();
    }

    public static ILifetimeScope Container => Host.Services.GetRequiredService<ILifetimeScope>();

    /// <summary>Runs SQL on the stand-in's MariaDB test database.</summary>
    public static void Sql(string sql, object? param = null)
    {
        using var connection = new MySqlConnection("Server=127.0.0.1;User ID=standin;Password=standin;Database=slamx_test");
        connection.Execute(sql, param);
    }
}

/// <summary>Keeps every error logged so that a test can look for the errors a call logged.</summary>
public sealed class LogSink : ILoggerProvider
{
    readonly ConcurrentQueue<(string Category, string Message, Exception? Error)> _errors = new();

    public ILogger CreateLogger(string categoryName) => new Logger(categoryName, _errors);
    public void Dispose() { }

    /// <summary>Drops what was logged so far and returns it.</summary>
    public List<(string Category, string Message, Exception? Error)> Take()
    {
        var taken = new List<(string, string, Exception?)>();
        while (_errors.TryDequeue(out var entry)) taken.Add(entry);
        return taken;
    }

    sealed class Logger(string category, ConcurrentQueue<(string, string, Exception?)> errors) : ILogger
    {
        public void Log<TState>(LogLevel logLevel, EventId eventId, TState state, Exception? exception, Func<TState, Exception?, string> formatter)
        {
            if (logLevel >= LogLevel.Error) errors.Enqueue((category, formatter(state, exception), exception));
        }

        public bool IsEnabled(LogLevel logLevel) => true;
        public IDisposable? BeginScope<TState>(TState state) where TState : notnull => null;
    }
}
