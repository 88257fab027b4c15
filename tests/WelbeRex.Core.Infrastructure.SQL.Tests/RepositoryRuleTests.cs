/*
 * The rules the repository jobs rest on, through the module and the SQL Server stand-in: what a
 * failed call logs and gives back, the midnight end date, empty labels and the lowercased name.
 */
using System.Collections;
using Microsoft.Extensions.Configuration;
using WelbeRex.Core.Infrastructure.BusinessLogic.Contracts.IRepositories;
using WelbeRex.Core.Infrastructure.BusinessLogic.Contracts.IRepositories.V3;
using WelbeRex.Core.Infrastructure.Domain.Collections;
using WelbeRex.Core.Infrastructure.Domain.Helpers;
using Xunit;

namespace WelbeRex.Core.Infrastructure.SQL.Tests;

/// <summary>
/// Every repository here is resolved through Harness and pointed at a database that has none of the
/// procedures, so each call fails. The tests then check what the repository throws or returns and
/// what it logs. They rely on Harness.Log.Take returning only the entries written since the
/// previous Take.
/// </summary>
public class RepositoryRuleTests
{
    /// <summary>A database without the procedures: every call in it fails as a missing procedure does.</summary>
    static readonly string Empty = Harness.ConnectionString("standin_empty");
    /// <summary>
    /// This collection model carries the empty database as its ConnectionString. It is passed to
    /// the calls that take a collection model instead of a connection string, so those calls fail
    /// the same way.
    /// </summary>
    static readonly CollectionWithAddressModel EmptyCollection = new() { CollectionId = "p", ConnectionString = Empty, PlatformId = 7 };
    /// <summary>
    /// DateTime(y, m, d) sets the time to 00:00:00, so Day is a midnight value. It serves as both
    /// start and end in the range calls and as the midnight end date in the end-date test.
    /// </summary>
    static readonly DateTime Day = new(2030, 1, 2);

    /// <summary>
    /// Static field initializers run before this body, but Empty is only a connection string, so
    /// nothing connects until a test runs. The IF NOT EXISTS form lets a second run reuse the
    /// database instead of failing.
    /// </summary>
    static RepositoryRuleTests() => Harness.Sql("CREATE DATABASE IF NOT EXISTS standin_empty");

    /// <summary>
    /// The order matters: resolve the repository, then point the SlamXConnection setting at the
    /// empty database, then drain the log. Because the drain comes last, anything logged while
    /// resolving or configuring is dropped, and LoggedOnce sees only the call under test.
    /// </summary>
    static T Failing<T>() where T : notnull
    {
        var repository = Harness.Resolve<T>();
        // Repositories that read their connection string from configuration, rather than from an
        // argument, are covered by this setting. It is assigned through the type, so it is shared
        // state for every test in the process until something replaces it.
        ConfigurationHelper.Configuration = new ConfigurationBuilder().AddInMemoryCollection(new Dictionary<string, string?> { ["SlamXConnection"] = Empty }).Build();
        Harness.Log.Take();
        return repository;
    }

    /// <summary>
    /// This asserts exactly one log entry since the last Take. The category only has to end with
    /// the repository class name, so a namespace-qualified category also passes. It hands back the
    /// logged exception so callers can compare it with the thrown one or read its Data.
    /// </summary>
    static Exception LoggedOnce(string repository)
    {
        var (category, _, error) = Assert.Single(Harness.Log.Take());
        Assert.EndsWith(repository, category);
        // The null-forgiving operator only quiets the compiler. A null entry would still fail
        // Assert.Same or throw when a caller reads Data.
        return error!;
    }

    [Fact]
    public async Task FailedCallsAreLoggedThenRethrown()
    {
        // Failing runs inside each lambda, not when the array is built. Each invocation therefore
        // gets a freshly resolved repository and a drained log right before its own call.
        var calls = new (string Repository, Func<Task> Call)[]
        {
            ("AirdropRepository", () => Failing<IAirdropRepository>().CheckAllocationAsync("0xa", "ethereum")),
            ("AirdropRepository", () => Failing<IAirdropRepository>().GenerateSnapshotAsync(Day, Day)),
            ("AirdropRepository", () => Failing<IAirdropRepository>().IsTwitterHandleExistAsync("@a")),
            ("CollectionConfigurationRepository", () => Failing<ICollectionConfigurationRepository>().GetByProductPathAsync("p")),
            ("CollectionConfigurationRepository", () => Failing<ICollectionConfigurationRepository>().GetAllPaginatedAsync(new CollectionConfigurationParameters())),
            ("CollectionConfigurationRepository", () => Failing<ICollectionConfigurationRepository>().GetProductPathByContractAddressAndPlatform("0xc", "ethereum")),
            ("CollectionConfigurationRepository", () => Failing<ICollectionConfigurationRepository>().GetAllShownCollectionsAsync()),
            ("CollectionConfigurationRepository", () => Failing<ICollectionConfigurationRepository>().GetContractAddressDetailsAsync(0, 1)),
            ("CollectionConfigurationRepository", () => Failing<ICollectionConfigurationRepository>().GetMarketCapOvertimeAsync(Empty, "week")),
            ("IndexRepository", () => Failing<IIndexRepository>().GetAllAsync()),
            ("OwnerNameLookupRepository", () => Failing<IOwnerNameLookupRepository>().GetAllAsync("0xa", "ethereum")),
            ("PlatformRepository", () => Failing<IPlatformRepository>().GetAllAsync()),
            ("PlatformRepository", () => Failing<IPlatformRepository>().GetBlockchainsAsync()),
            ("PlatformRepository", () => Failing<IPlatformRepository>().GetByIdAsync(1)),
            ("PlatformRepository", () => Failing<IPlatformRepository>().GetPlatformSymbolByNameAsync("ethereum")),
            ("PlatformRepository", () => Failing<IPlatformRepository>().GetShardPlatformIDByName(Empty, "ethereum")),
            ("SaleSummaryRepository", () => Failing<ISaleSummaryRepository>().GetDailyCollectionSaleSummariesAsync("p")),
            ("SaleSummaryRepository", () => Failing<ISaleSummaryRepository>().GetMonthlyCollectionSaleSummariesAsync("p")),
            ("ShardRepository", () => Failing<IShardRepository>().GetAllAsync()),
            ("SocialServiceRepository", () => Failing<ISocialServiceRepository>().GetSocialServicesAsync()),
        };
        foreach (var (repository, call) in calls)
        {
            // ThrowsAnyAsync accepts any exception type, so the test does not pin which exception
            // the database raises.
            var thrown = await Assert.ThrowsAnyAsync<Exception>(call);
            // Assert.Same checks that the logged exception is the very instance that reached the
            // caller. This shows the repository logs and then passes the original exception on
            // rather than wrapping it.
            Assert.Same(thrown, LoggedOnce(repository));
        }
    }

    [Fact]
    public async Task FailedCallsAreLoggedThenAnsweredWithNullOrEmpty()
    {
        // Each result is awaited and boxed to object?, so plain results and single members read
        // from returned models share one null check. An exception escaping any of these calls
        // fails the test.
        var nulls = new (string Repository, Func<Task<object?>> Call)[]
        {
            ("BlockchainTransactionSummariesRepository", async () => await Failing<IBlockchainTransactionSummariesRepository>().GetMonthlyAsync("ethereum", Day, Day)),
            ("BlockchainTransactionSummariesRepository", async () => await Failing<IBlockchainTransactionSummariesRepository>().GetDailyAsync("ethereum", Day, Day)),
            ("BlockchainTransactionSummariesRepository", async () => await Failing<IBlockchainTransactionSummariesRepository>().GetBucketAsync("ethereum", Day, Day)),
            ("GlobalTransactionSummariesRepository", async () => await Failing<IGlobalTransactionSummariesRepository>().GetMonthlyAsync(Day, Day)),
            ("GlobalTransactionSummariesRepository", async () => await Failing<IGlobalTransactionSummariesRepository>().GetDailyAsync(Day, Day)),
            ("GlobalTransactionSummariesRepository", async () => await Failing<IGlobalTransactionSummariesRepository>().GetWeeklyAsync(Day, Day)),
            ("GlobalTransactionSummariesRepository", async () => await Failing<IGlobalTransactionSummariesRepository>().GetBucketAsync(Day, Day)),
            ("GlobalTransactionSummariesRepository", async () => await Failing<IGlobalTransactionSummariesRepository>().GetYearlyAsync()),
            ("GlobalTransactionSummariesRepository", async () => await Failing<IGlobalTransactionSummariesRepository>().GetIntervalSummaryAsync(1)),
            ("GlobalTransactionSummariesRepository", async () => await Failing<IGlobalTransactionSummariesRepository>().GetAllTimeSummaryAsync()),
            ("MarketplaceRepository", async () => await Failing<IMarketplaceRepository>().GetMarketplaceByContractAddressAsync("0xm")),
            ("LogTransfersRepositoryV3", async () => await Failing<ILogTransfersRepositoryV3>().GetTokenTransfersByCollectionByTime(EmptyCollection, 1, 0, Day, Day)),
            ("LogTransfersRepositoryV3", async () => await Failing<ILogTransfersRepositoryV3>().GetTokenTransfersByCollectionAndToken(EmptyCollection, "1", "0xc")),
            ("LogTransfersRepositoryV3", async () => await Failing<ILogTransfersRepositoryV3>().GetTransfersByBlockchainIdAndWalletAddress("ethereum", "0xa", Empty)),
            ("OwnerCollectionsRepositoryV3", async () => await Failing<IOwnerCollectionsRepositoryV3>().GetTokensCSV(Empty, ["1"])),
            // an empty model: its members stay null
            ("CollectionConfigurationRepository", async () => (await Failing<ICollectionConfigurationRepository>().GetTopPrimarySetItemsCSVAsync(Empty, 0, 1)).Data),
            ("CollectionConfigurationRepository", async () => (await Failing<ICollectionConfigurationRepository>().GetTopNamesAsync(Empty, 0, 1)).Data),
            ("CollectionConfigurationRepository", async () => (await Failing<ICollectionConfigurationRepository>().GetCollectionConfigurationByPathAsync(Empty, "p")).ProductPath),
            ("OwnerRepository", async () => (await Failing<IOwnerRepository>().GetOwnerCSVAsync(Empty, "0xa")).Address),
        };
        foreach (var (repository, call) in nulls)
        {
            Assert.Null(await call());
            // A non-null SqlQuery entry in Data shows the failure went through the Ext query
            // helpers. The other test file shows those helpers attaching the query text,
            // connection string and parameters.
            Assert.NotNull(LoggedOnce(repository).Data["SqlQuery"]);
        }

        // Results are typed as the non-generic IEnumerable so sequences of different element types
        // share one Assert.Empty. These calls answer a failure with an empty sequence; a null
        // would fail that assertion.
        var empties = new (string Repository, Func<Task<IEnumerable>> Call)[]
        {
            ("LogSalesRepositoryV3", async () => await Failing<ILogSalesRepositoryV3>().GetSalesSummariesAsync(Empty, ["p"])),
            ("LogSalesRepositoryV3", async () => await Failing<ILogSalesRepositoryV3>().GetRecentSalesOffsetAtAsync(Empty, ["p"], 1, null)),
            ("CollectionConfigurationRepository", async () => await Failing<ICollectionConfigurationRepository>().GetTopSetsCSVAsync(Empty, 0, 1)),
            ("CollectionConfigurationRepository", async () => await Failing<ICollectionConfigurationRepository>().GetTopSeriesCSVAsync(Empty, 0, 1)),
            ("CollectionConfigurationRepository", async () => await Failing<ICollectionConfigurationRepository>().GetTopOwnersAsync(Empty, 0, 1)),
            ("OwnerRepository", async () => await Failing<IOwnerRepository>().GetOwnerCSVOvertimeAsync(Empty, "0xa", "week")),
            ("OwnerRepository", async () => await Failing<IOwnerRepository>().GetTopTokensCSVAsync(Empty, 0, 1, null!, null!)),
            ("SalesRepository", async () => await Failing<ISalesRepository>().GetTokenSalesAsync(EmptyCollection, "1", "0xc")),
        };
        foreach (var (repository, call) in empties)
        {
            // Assert.Empty enumerates the result, so a sequence that throws when enumerated also
            // fails here.
            Assert.Empty(await call());
            Assert.NotNull(LoggedOnce(repository).Data["SqlQuery"]);
        }
    }

    [Fact]
    public async Task PlatformNameIsSentLowercased()
    {
        // The call fails on the empty database, but the exception carries the parameters the
        // repository actually sent.
        var thrown = await Assert.ThrowsAnyAsync<Exception>(() => Failing<IPlatformRepository>().GetByNameAsync("EtherEUM"));
        // The value was passed in as "EtherEUM" and is logged as "ethereum", which shows the name
        // is lowercased before it reaches the query.
        Assert.Equal("ethereum", thrown.Data["platformName"]);
    }

    [Fact]
    public async Task OnlyAMidnightEndDateCoversItsWholeDay()
    {
        // The only sale sits at 18:00 on Day, well after midnight.
        Harness.Sql("DELETE FROM sales; INSERT INTO sales VALUES ('p','1','0xc',2,'2030-01-02 18:00')");
        var sales = Harness.Resolve<ILogSalesRepositoryV3>();

        // With endAt exactly at midnight of Day, the 18:00 sale is returned, so a midnight end
        // date is widened to cover the whole of that day.
        Assert.Single(await sales.GetRecentSalesOffsetAtAsync(Harness.ConnectionString(), ["p"], 5, null, endAt: Day));
        // Adding one second makes the end an exact moment. The 18:00 sale lies after it, so
        // nothing comes back, and the widening applies only to a midnight value.
        Assert.Empty(await sales.GetRecentSalesOffsetAtAsync(Harness.ConnectionString(), ["p"], 5, null, endAt: Day.AddSeconds(1)));
    }

    [Fact]
    public async Task MissingLabelsRowGivesAnEmptyModel()
    {
        // Both label tables are emptied while a token and a matching sale remain. Any empty result
        // can then only come from the missing labels row, not from missing data.
        Harness.Sql("DELETE FROM tokens; DELETE FROM sales; DELETE FROM topPrimarySetItemsLabels; DELETE FROM topNamesLabels;" +
            "INSERT INTO tokens VALUES ('1','Alpha','Set A','S1','0xo1',1); INSERT INTO sales VALUES ('p','1','0xc',5,'2030-01-01')");
        var collections = Harness.Resolve<ICollectionConfigurationRepository>();

        var items = await collections.GetTopPrimarySetItemsCSVAsync(Harness.ConnectionString(), 0, 5);
        // Even though data exists, Data and both labels stay null. With no labels row the whole
        // model is left unfilled. The tuple checks all three members in one assertion.
        Assert.Equal((null, null, null), (items.Data, items.PrimarySetItemsLabel, items.TopPrimarySetItemsLabel));
        var names = await collections.GetTopNamesAsync(Harness.ConnectionString(), 0, 5);
        Assert.Equal((null, null, null), (names.Data, names.NameLabel, names.TopNamesLabel));
    }
}
