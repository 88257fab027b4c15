/*
 * The rules that need no database: connection string resolution, the platform mapper, the
 * module's registrations and the details DapperExtensions adds to a failure.
 */
using System.Data.SqlClient;
using Autofac;
using Dapper;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Primitives;
using WelbeRex.Core.Infrastructure.BusinessLogic.Contracts.IRepositories;
using WelbeRex.Core.Infrastructure.Domain.Enums;
using WelbeRex.Core.Infrastructure.Domain.Helpers;
using WelbeRex.Core.Infrastructure.Domain.Platforms;
using WelbeRex.Core.Infrastructure.SQL.Adapters;
using WelbeRex.Core.Infrastructure.SQL.Contracts;
using WelbeRex.Core.Infrastructure.SQL.Extensions;
using Xunit;

namespace WelbeRex.Core.Infrastructure.SQL.Tests;

/// <summary>
/// These tests need no reachable database: configuration, mapping and registration are checked in
/// memory, and failed queries only need a connection that cannot open.
/// </summary>
public class RulesWithoutDatabaseTests
{
    [Fact]
    public void ConnectionHelperGivesTheConfiguredValueElseLogsAndFallsBack()
    {
        var helper = Harness.Resolve<ISQLConnectionHelper>();
        // Draining here keeps anything logged during resolution out of the empty-log check below.
        Harness.Log.Take();
        Assert.Equal(Harness.ConnectionString(), helper.GetConnectionStringByType(ConnectionStringType.Default));
        Assert.Equal(Harness.ConnectionString(), helper.GetConnectionStringByType(ConnectionStringType.DefaultConnection));
        // Both Default types return the harness string without logging anything.
        Assert.Empty(Harness.Log.Take());

        // A value of only whitespace is treated like a missing one.
        var blank = new ConfigurationBuilder().AddInMemoryCollection(new Dictionary<string, string?> { ["SlamXConnection"] = " " }).Build();
        // There are three cases: no configuration at all, a blank value, and a configuration whose
        // every read throws. The throwing one logs two entries instead of one.
        foreach (var (configuration, errors) in new[] { ((IConfiguration?)null, 1), (blank, 1), (new FailingConfiguration(), 2) })
        {
            ConfigurationHelper.Configuration = configuration;
            // In every case the helper falls back to a built-in connection string rather than
            // throwing.
            Assert.StartsWith("data source=sqlserver.example;", helper.GetConnectionStringByType(ConnectionStringType.SlamXConnection));
            var logged = Harness.Log.Take();
            Assert.Equal(errors, logged.Count);
            // Index ^1 takes the last entry. For the throwing configuration that is the second of
            // its two entries.
            Assert.Contains("Couldn't get the connection string", logged[^1].Message);
        }
    }

    /// <summary>
    /// Every read throws and the indexer setter ignores writes, so whatever the helper tries on it
    /// fails.
    /// </summary>
    sealed class FailingConfiguration : IConfiguration
    {
        public string? this[string key] { get => throw new InvalidOperationException("unreadable"); set { } }
        public IEnumerable<IConfigurationSection> GetChildren() => throw new InvalidOperationException();
        public IChangeToken GetReloadToken() => throw new InvalidOperationException();
        public IConfigurationSection GetSection(string key) => throw new InvalidOperationException();
    }

    [Fact]
    public void MapperTakesPlatformFieldsFromTheFirstRowAndOrdersSocials()
    {
        // An empty list maps to null rather than to an empty model.
        Assert.Null(PlatformDetailModelMapper.Map(new List<PlatformSocial>()));

        // The second row differs in id and name, so any field taken from it would show up in the
        // assertions.
        var model = PlatformDetailModelMapper.Map(new[]
        {
            new PlatformSocial { PlatformId = 7, Name = "first", IsEVM = true, DefaultShardId = 3, DisplayOrder = 2, ServiceName = "b", UserURL = "u2" },
            new PlatformSocial { PlatformId = 8, Name = "second", DisplayOrder = 1, ServiceName = "a", UserURL = "u1" },
        });

        Assert.Equal((7, "first", true, 3), (model.Id, model.Name, model.IsEVM, model.DefaultShardId));
        // Socials come out ordered by DisplayOrder. The second row has order 1 and service "a", so
        // it comes first, ahead of the first row's order 2 and service "b".
        Assert.Equal(new[] { "a", "b" }, model.Socials.Select(s => s.ServiceName));
        // The URLs follow their own rows, which shows whole entries are reordered, not one field
        // alone.
        Assert.Equal(new[] { "u1", "u2" }, model.Socials.Select(s => s.UserURL));
    }

    [Fact]
    public void ModuleRegistersEveryRepositoryContractAndOneConnectionHelper()
    {
        var contracts = typeof(IAirdropRepository).Assembly.GetTypes()
            .Where(t => t.IsInterface && t.Namespace!.StartsWith("WelbeRex.Core.Infrastructure.BusinessLogic.Contracts.IRepositories")).ToList();
        // The prefix match also takes in sub-namespaces such as V3, and all of them count toward
        // the 16.
        Assert.Equal(16, contracts.Count);

        using var first = Harness.Container.BeginLifetimeScope();
        using var second = Harness.Container.BeginLifetimeScope();
        foreach (var contract in contracts)
        {
            // Each contract resolves to a class named as the contract without its leading letter,
            // for example IAirdropRepository to AirdropRepository.
            Assert.Equal(contract.Name[1..], first.Resolve(contract).GetType().Name);
        }
        // Two separate scopes get the same helper instance, so it is shared by the container
        // rather than created per scope.
        Assert.Same(first.Resolve<ISQLConnectionHelper>(), second.Resolve<ISQLConnectionHelper>());
    }

    [Fact]
    public async Task FailedQueryCarriesSqlCutConnectionStringAndParameters()
    {
        // The connect timeout of one second keeps the failing open short.
        await using var userFirst = new SqlConnection("Data Source=127.0.0.1,9;Initial Catalog=Shop;User ID=Someone;Password=Secret;Connect Timeout=1");
        // Each Ext helper wraps the SqlException in a plain Exception. ThrowsAsync needs that
        // exact type, and its Data holds the query, the connection string and the parameters.
        var error = await Assert.ThrowsAsync<Exception>(() => userFirst.QueryAsyncExt<int>("[api].[anything]", new { Id = 5, Name = (string?)null }));
        Assert.IsType<SqlException>(error.InnerException);
        Assert.Equal("[api].[anything]", error.Data["SqlQuery"]);
        // The connection string is lowercased and cut off at the first credential key. Only data
        // source and initial catalog remain here because the user key comes right after them.
        Assert.Equal("data source=127.0.0.1,9;initial catalog=shop;", error.Data["SqlConnectionString"]);
        Assert.Equal("5", error.Data["Id"]);
        // A parameter whose value is null is still recorded, with a null value.
        Assert.True(error.Data.Contains("Name") && error.Data["Name"] == null);

        var parameters = new DynamicParameters();
        parameters.Add("platform", "Ethereum");
        await using var passwordFirst = new SqlConnection("Data Source=127.0.0.1,9;Password=Secret;User ID=Someone;Connect Timeout=1");
        // DynamicParameters are recorded too, and the cut falls at the password key when that key
        // comes first.
        error = await Assert.ThrowsAsync<Exception>(() => passwordFirst.QueryMultipleAsyncExt("select 1", parameters));
        Assert.IsType<SqlException>(error.InnerException);
        Assert.Equal("data source=127.0.0.1,9;", error.Data["SqlConnectionString"]);
        Assert.Equal("Ethereum", error.Data["platform"]);

        parameters.Add("address", null);
        // The short credential keys UID and PWD end the kept part just as the long ones do.
        await using var shortKeys = new SqlConnection("Data Source=127.0.0.1,9;UID=Someone;PWD=Secret;Connect Timeout=1");
        error = await Assert.ThrowsAsync<Exception>(() => shortKeys.QueryAsyncExt<int>("[api].[anything]", parameters));
        Assert.IsType<SqlException>(error.InnerException);
        Assert.Equal("data source=127.0.0.1,9;", error.Data["SqlConnectionString"]);
        Assert.True(error.Data.Contains("address") && error.Data["address"] == null);

        // ExecuteAsyncExt accepts a dictionary of parameters as well, and stores the value 5 as
        // the string "5".
        error = await Assert.ThrowsAsync<Exception>(() => shortKeys.ExecuteAsyncExt("[api].[anything]", new Dictionary<string, object> { ["Id"] = 5 }));
        Assert.IsType<SqlException>(error.InnerException);
        Assert.Equal("5", error.Data["Id"]);
    }
}
