/*
 * One test a repository job: each resolves its repository through the module, lays its own rows in
 * the stand-in's test database, calls the repository through the SQL Server stand-in and checks
 * what came back.
 */
using WelbeRex.Core.Infrastructure.BusinessLogic.Contracts.IRepositories;
using WelbeRex.Core.Infrastructure.BusinessLogic.Contracts.IRepositories.V3;
using WelbeRex.Core.Infrastructure.Domain.Collections;
using Xunit;

namespace WelbeRex.Core.Infrastructure.SQL.Tests;

/// <summary>
/// The tests share the one slamx_test database, and the assembly attribute in Harness turns off
/// parallel runs, so each test starts by deleting the tables it reads and laying its own rows; the
/// expected values below follow from those rows.
/// </summary>
public class RepositoryJobTests
{
    static readonly string Cs = Harness.ConnectionString();
    /// <summary>
    /// Builds a 2030 date at the given hour, matching the year of the seeded rows; D(1, 5, 10) is
    /// 2030-01-05 10:00.
    /// </summary>
    static DateTime D(int month, int day, int hour = 0) => new(2030, month, day, hour, 0, 0);

    /// <summary>
    /// Shared seed for CollectionAnalytics, TokensCsv and OwnerAnalytics: token 1 (Alpha, Set A,
    /// S1, owner 0xo1) sold for 5, token 2 (Beta, Set A, S2, 0xo1) for 1 and token 3 (Gamma, Set B,
    /// S2, 0xo2) for 3, all under product path p.
    /// </summary>
    const string Tokens = "DELETE FROM tokens; DELETE FROM sales; INSERT INTO tokens VALUES ('1','Alpha','Set A','S1','0xo1',1), ('2','Beta','Set A','S2','0xo1',0), ('3','Gamma','Set B','S2','0xo2',1);" +
        "INSERT INTO sales VALUES ('p','1','0xc',5,'2030-01-01'), ('p','2','0xc',1,'2030-01-02'), ('p','3','0xc',3,'2030-01-03');";

    /// <summary>
    /// The January snapshot counts the two ethereum rows, 0xa with 10.5 and 0xb with 4, giving 2
    /// addresses and 14.5; the polygon row of February 1 falls outside the range.
    /// </summary>
    [Fact]
    public async Task Airdrop()
    {
        Harness.Sql("DELETE FROM airdropAllocations; DELETE FROM airdropTwitterHandles; INSERT INTO airdropTwitterHandles VALUES ('@alice');" +
            "INSERT INTO airdropAllocations VALUES ('0xa','ethereum',10.5,'2030-01-02'), ('0xb','ethereum',4,'2030-01-03'), ('0xa','polygon',1,'2030-02-01')");
        var airdrop = Harness.Resolve<IAirdropRepository>();

        var allocation = await airdrop.CheckAllocationAsync("0xa", "polygon");
        Assert.Equal(("0xa", "polygon", 1m), (allocation.Address, allocation.Platform, allocation.Allocation));
        var snapshot = await airdrop.GenerateSnapshotAsync(D(1, 1), D(1, 31));
        Assert.Equal((D(1, 1), D(1, 31), 2, 14.5m), (snapshot.StartDate, snapshot.EndDate, snapshot.AddressCount, snapshot.TotalAllocation));
        Assert.True(await airdrop.IsTwitterHandleExistAsync("@alice"));
        Assert.False(await airdrop.IsTwitterHandleExistAsync("@bob"));
    }

    /// <summary>
    /// Only the ethereum rows count: January has two transactions of 1 and 2 (volume 3) and
    /// February one of 4, and both January ones fall on Jan 5 in the 10:00 to 11:00 hour, so the
    /// daily and bucket calls each give one entry of 2 and 3.
    /// </summary>
    [Fact]
    public async Task PlatformTransactionSummaries()
    {
        Harness.Sql("DELETE FROM transactions; INSERT INTO transactions VALUES ('ethereum','2030-01-05 10:15',1), ('ethereum','2030-01-05 10:45',2), ('ethereum','2030-02-01 08:00',4), ('polygon','2030-01-05 10:20',8)");
        var summaries = Harness.Resolve<IBlockchainTransactionSummariesRepository>();

        Assert.Equal([(D(1, 1), 2, 3m), (D(2, 1), 1, 4m)], (await summaries.GetMonthlyAsync("ethereum", D(1, 1), D(2, 28))).Select(s => (s.Month, s.TransactionCount, s.Volume)));
        Assert.Equal([(D(1, 5), 2, 3m)], (await summaries.GetDailyAsync("ethereum", D(1, 1), D(1, 31))).Select(s => (s.Date, s.TransactionCount, s.Volume)));
        Assert.Equal([(D(1, 5, 10), 2, 3m)], (await summaries.GetBucketAsync("ethereum", D(1, 5, 10), D(1, 5, 11))).Select(s => (s.BucketStart, s.TransactionCount, s.Volume)));
    }

    /// <summary>
    /// Week starts are Mondays: Jan 5 belongs to the week of 2029-12-31, Jan 7 starts its own week
    /// and Feb 1 falls in the week of Jan 28. The row dated one hour before now is outside the 2030
    /// ranges, so GetYearlyAsync is checked with Contains for 2030 (three rows, 1+2+4 = 7), while
    /// the interval call of 1 expects that row alone and the all-time totals take all four rows
    /// (1+2+4+8 = 15).
    /// </summary>
    [Fact]
    public async Task GlobalTransactionSummaries()
    {
        Harness.Sql("DELETE FROM transactions; INSERT INTO transactions VALUES ('ethereum','2030-01-05 10:15',1), ('polygon','2030-01-07 10:45',2), ('ethereum','2030-02-01 08:00',4), ('ethereum',NOW() - INTERVAL 1 HOUR,8)");
        var summaries = Harness.Resolve<IGlobalTransactionSummariesRepository>();

        Assert.Equal([(D(1, 5), 1, 1m), (D(1, 7), 1, 2m)], (await summaries.GetDailyAsync(D(1, 1), D(1, 31))).Select(s => (s.Date, s.TransactionCount, s.Volume)));
        Assert.Equal([(new DateTime(2029, 12, 31), 1, 1m), (D(1, 7), 1, 2m), (D(1, 28), 1, 4m)], (await summaries.GetWeeklyAsync(D(1, 1), D(2, 28))).Select(s => (s.WeekStart, s.TransactionCount, s.Volume)));
        Assert.Equal([(D(1, 1), 2, 3m), (D(2, 1), 1, 4m)], (await summaries.GetMonthlyAsync(D(1, 1), D(2, 28))).Select(s => (s.Month, s.TransactionCount, s.Volume)));
        Assert.Equal([(D(1, 5, 10), 1, 1m), (D(1, 7, 10), 1, 2m)], (await summaries.GetBucketAsync(D(1, 5), D(1, 8))).Select(s => (s.BucketStart, s.TransactionCount, s.Volume)));
        Assert.Contains((2030, 3, 7m), (await summaries.GetYearlyAsync()).Select(s => (s.Year, s.TransactionCount, s.Volume)));
        var interval = await summaries.GetIntervalSummaryAsync(1);
        Assert.Equal((1, 1, 8m), (interval.Interval, interval.TransactionCount, interval.Volume));
        var allTime = await summaries.GetAllTimeSummaryAsync();
        Assert.Equal((4, 15m), (allTime.TransactionCount, allTime.Volume));
    }

    /// <summary>
    /// The fifth to seventh inserted values come back as IsShow, IsEnabled and DatabaseTypeId, so
    /// b-path reads as hidden, enabled and type 2.
    /// </summary>
    [Fact]
    public async Task CollectionSettings()
    {
        Harness.Sql("DELETE FROM collections; INSERT INTO collections VALUES ('a-path','A','ethereum','0xa',1,1,1,'{}'), ('b-path','B','polygon','0xb',0,1,2,'{}'), ('c-path','C','ethereum','0xc',1,0,1,'{}')");
        var collections = Harness.Resolve<ICollectionConfigurationRepository>();

        var b = await collections.GetByProductPathAsync("b-path");
        Assert.Equal(("B", "polygon", "0xb", false, true, 2), (b.Name, b.Platform, b.ContractAddress, b.IsShow, b.IsEnabled, b.DatabaseTypeId));
        Assert.Null(await collections.GetByProductPathAsync("b-path", true, null));
        // With offset 1 and limit 1 the expected page is b-path, the second of the three paths.
        Assert.Equal(["b-path"], (await collections.GetAllPaginatedAsync(new CollectionConfigurationParameters { Offset = 1, Limit = 1 })).Select(c => c.ProductPath));
        Assert.Equal("c-path", await collections.GetProductPathByContractAddressAndPlatform("0xc", "ethereum"));
        // Both ethereum collections with the first flag 1 are expected, c-path included even
        // though its IsEnabled is 0; the polygon one is left out.
        Assert.Equal(["a-path", "c-path"], (await collections.GetAllShownCollectionsAsync(1, "ethereum")).Select(c => c.ProductPath));
        Assert.Equal([("c-path", "ethereum", "0xc")], (await collections.GetContractAddressDetailsAsync(1, 5, platform: "ethereum")).Select(c => (c.ProductPath, c.Platform, c.ContractAddress)));
    }

    /// <summary>
    /// Only the week rows of marketCaps are expected, not the day row. Set volumes add the token
    /// sales: Set A is 5+1 = 6 and Set B is 3; series S1 is 5 and S2 is 1+3 = 4, so the page at
    /// offset 1 with one item holds S2.
    /// </summary>
    [Fact]
    public async Task CollectionAnalytics()
    {
        Harness.Sql(Tokens + "DELETE FROM marketCaps; DELETE FROM topPrimarySetItemsLabels; DELETE FROM topNamesLabels; DELETE FROM collections;" +
            "INSERT INTO marketCaps VALUES ('week','2030-01-01',10), ('week','2030-01-08',12), ('day','2030-01-01',9); INSERT INTO topPrimarySetItemsLabels VALUES ('Item','Top items');" +
            "INSERT INTO topNamesLabels VALUES ('Name','Top names'); INSERT INTO collections VALUES ('p','P','ethereum','0xc',1,1,1,'{\"k\":1}')");
        var collections = Harness.Resolve<ICollectionConfigurationRepository>();

        Assert.Equal([(D(1, 1), 10m), (D(1, 8), 12m)], (await collections.GetMarketCapOvertimeAsync(Cs, "week")).Select(m => (m.Date, m.MarketCap)));
        Assert.Equal([("Set A", 6m), ("Set B", 3m)], (await collections.GetTopSetsCSVAsync(Cs, 0, 10)).Select(s => (s.SetName, s.Volume)));
        Assert.Equal([("S2", 4m)], (await collections.GetTopSeriesCSVAsync(Cs, 1, 1)).Select(s => (s.Series, s.Volume)));
        // Beta, whose last tokens value is 0, is not among the expected items, leaving Alpha 5 and
        // Gamma 3.
        var items = await collections.GetTopPrimarySetItemsCSVAsync(Cs, 0, 10);
        Assert.Equal([("Alpha", 5m), ("Gamma", 3m)], items.Data.Select(i => (i.Name, i.Volume)));
        Assert.Equal(("Item", "Top items"), (items.PrimarySetItemsLabel, items.TopPrimarySetItemsLabel));
        // By volume the names run Alpha 5, Gamma 3, Beta 1; the page at offset 1 with two items is
        // Gamma and Beta.
        var names = await collections.GetTopNamesAsync(Cs, 1, 2);
        Assert.Equal([("Gamma", 3m), ("Beta", 1m)], names.Data.Select(i => (i.Name, i.Volume)));
        Assert.Equal(("Name", "Top names"), (names.NameLabel, names.TopNamesLabel));
        // Owner 0xo1 holds tokens 1 and 2, and 0xo2 holds token 3.
        Assert.Equal([("0xo1", 2), ("0xo2", 1)], (await collections.GetTopOwnersAsync(Cs, 0, 10)).Select(o => (o.OwnerAddress, o.TokenCount)));
        var configuration = await collections.GetCollectionConfigurationByPathAsync(Cs, "p");
        Assert.Equal(("p", "{\"k\":1}"), (configuration.ProductPath, configuration.Configuration));
    }

    [Fact]
    public async Task MarketIndexes()
    {
        Harness.Sql("DELETE FROM indexes; INSERT INTO indexes VALUES (5,'Top 5')");
        Assert.Equal([(5, "Top 5")], (await Harness.Resolve<IIndexRepository>().GetAllAsync()).Select(i => (i.Id, i.Name)));
    }

    /// <summary>
    /// Summaries cover only the paths asked for: p1 has two sales of 2 and 3 (volume 5), p2 one of
    /// 4, and p3 is left out.
    /// </summary>
    [Fact]
    public async Task SalesByProductPaths()
    {
        Harness.Sql("DELETE FROM sales; INSERT INTO sales VALUES ('p1','1','0xc',2,'2030-01-01 10:00'), ('p1','2','0xc',3,'2030-01-02 18:00'), ('p2','3','0xc',4,'2030-01-03 09:00'), ('p3','4','0xc',8,'2030-01-02 12:00')");
        var sales = Harness.Resolve<ILogSalesRepositoryV3>();

        Assert.Equal([("p1", 2, 5m), ("p2", 1, 4m)], (await sales.GetSalesSummariesAsync(Cs, ["p1", "p2"])).Select(s => (s.ProductPath, s.SaleCount, s.Volume)));
        // Newest first with two wanted: p2's sale of Jan 3 09:00, then p1's of Jan 2 18:00.
        Assert.Equal([("p2", "3", 4m, D(1, 3, 9)), ("p1", "2", 3m, D(1, 2, 18))], (await sales.GetRecentSalesOffsetAtAsync(Cs, ["p1", "p2"], 2, null)).Select(s => (s.ProductPath, s.TokenId, s.Price, s.SoldOn)));
        // Of the p1 and p2 sales, token 1 (Jan 1 10:00) and token 3 (Jan 3 09:00, equal to the
        // first time given) are not expected, leaving token 2 sold Jan 2 18:00.
        Assert.Equal(["2"], (await sales.GetRecentSalesOffsetAtAsync(Cs, ["p1", "p2"], 5, D(1, 3, 9), D(1, 1, 12), D(1, 2))).Select(s => s.TokenId));
    }

    /// <summary>
    /// The first call expects the stored platform value 1, while the second expects 7, the
    /// PlatformId of the model passed in. Of the three January transfers of p, the one on Jan 1 is
    /// not in the first expected list. The wallet lookup expects the three ethereum rows in which
    /// 0xb sends or receives; the polygon row sent by 0xb is left out.
    /// </summary>
    [Fact]
    public async Task TokenTransfers()
    {
        Harness.Sql("DELETE FROM transfers; INSERT INTO transfers VALUES ('p','1','0xc','ethereum',1,'0xa','0xb','2030-01-01'), ('p','1','0xc','ethereum',1,'0xb','0xc','2030-01-02')," +
            "('p','2','0xc','ethereum',1,'0xb','0xd','2030-01-03'), ('q','9','0xq','polygon',2,'0xb','0xe','2030-01-04')");
        var transfers = Harness.Resolve<ILogTransfersRepositoryV3>();
        var collection = new CollectionWithAddressModel { CollectionId = "p", ConnectionString = Cs, PlatformId = 7 };

        Assert.Equal([("1", "0xb", "0xc", D(1, 2), 1), ("2", "0xb", "0xd", D(1, 3), 1)], (await transfers.GetTokenTransfersByCollectionByTime(collection, 2, 1, D(1, 1), D(1, 31))).Select(t => (t.TokenId, t.FromAddress, t.ToAddress, t.TransferredOn, t.PlatformId)));
        Assert.Equal([("0xa", 7), ("0xb", 7)], (await transfers.GetTokenTransfersByCollectionAndToken(collection, "1", "0xc")).Select(t => (t.FromAddress, t.PlatformId)));
        Assert.Equal([("p", "1", "0xa"), ("p", "1", "0xb"), ("p", "2", "0xb")], (await transfers.GetTransfersByBlockchainIdAndWalletAddress("ethereum", "0xb", Cs)).Select(t => (t.ProductPath, t.TokenId, t.FromAddress)));
    }

    [Fact]
    public async Task MarketplaceByContractAddress()
    {
        Harness.Sql("DELETE FROM marketplaces; INSERT INTO marketplaces VALUES (3,'Market','0xm')");
        var marketplace = await Harness.Resolve<IMarketplaceRepository>().GetMarketplaceByContractAddressAsync("0xm");
        Assert.Equal((3, "Market", "0xm"), (marketplace.Id, marketplace.Name, marketplace.ContractAddress));
    }

    /// <summary>
    /// The ids are asked for as 3 then 1, but the expected list is in order 1, 3.
    /// </summary>
    [Fact]
    public async Task TokensCsv()
    {
        Harness.Sql(Tokens);
        Assert.Equal([("1", "Alpha", "Set A", "S1"), ("3", "Gamma", "Set B", "S2")], (await Harness.Resolve<IOwnerCollectionsRepositoryV3>().GetTokensCSV(Cs, ["3", "1"])).Select(t => (t.TokenId, t.Name, t.SetName, t.Series)));
    }

    [Fact]
    public async Task OwnerNameLookup()
    {
        // Only the row matching both address and platform is expected; 0xa's ethereum name and
        // 0xb's row are left out.
        Harness.Sql("DELETE FROM ownerNames; INSERT INTO ownerNames VALUES ('0xa','ethereum','alice'), ('0xa','polygon','al'), ('0xb','polygon','bob')");
        Assert.Equal([("0xa", "polygon", "al")], (await Harness.Resolve<IOwnerNameLookupRepository>().GetAllAsync("0xa", "polygon")).Select(o => (o.Address, o.Platform, o.Name)));
    }

    /// <summary>
    /// Owner 0xo1 holds tokens 1 and 2, so the expected count is 2 and the volume 5+1 = 6. Only the
    /// week history rows are expected, and series S2 lists Gamma (3) ahead of Beta (1).
    /// </summary>
    [Fact]
    public async Task OwnerAnalytics()
    {
        Harness.Sql(Tokens + "DELETE FROM ownerTokenHistory; INSERT INTO ownerTokenHistory VALUES ('0xo1','week','2030-01-01',1), ('0xo1','week','2030-01-08',2), ('0xo1','day','2030-01-01',1)");
        var owners = Harness.Resolve<IOwnerRepository>();

        var owner = await owners.GetOwnerCSVAsync(Cs, "0xo1");
        Assert.Equal(("0xo1", 2, 6m), (owner.Address, owner.TokenCount, owner.Volume));
        Assert.Equal([(D(1, 1), 1), (D(1, 8), 2)], (await owners.GetOwnerCSVOvertimeAsync(Cs, "0xo1", "week")).Select(o => (o.Date, o.TokenCount)));
        Assert.Equal([("3", "Gamma", 3m), ("2", "Beta", 1m)], (await owners.GetTopTokensCSVAsync(Cs, 0, 10, "S2", null)).Select(t => (t.TokenId, t.Name, t.Price)));
    }

    /// <summary>
    /// Only ethereum has IsBlockchain 1, so the blockchain list is id 1. The name is looked up as
    /// "Ethereum" against the stored "ethereum". Socials are inserted Discord first but expected
    /// Twitter first, in display order 1 then 2.
    /// </summary>
    [Fact]
    public async Task Platforms()
    {
        Harness.Sql("DELETE FROM platforms; DELETE FROM socialServices; DELETE FROM platformSocials; INSERT INTO platforms (Id, Name, BaseCurrency, IsBlockchain) VALUES (1,'ethereum','ETH',1), (2,'visa','USD',0);" +
            "INSERT INTO socialServices VALUES (1,'Twitter','t.png','https://t'), (2,'Discord','d.png','https://d'); INSERT INTO platformSocials VALUES (1,2,2,'eth-d','https://d/eth'), (1,1,1,'eth-t','https://t/eth')");
        var platforms = Harness.Resolve<IPlatformRepository>();

        Assert.Equal(["ethereum", "visa"], (await platforms.GetAllAsync()).Select(p => p.Name));
        Assert.Equal([1], (await platforms.GetBlockchainsAsync()).Select(p => p.Id));
        var ethereum = await platforms.GetByNameAsync("Ethereum");
        Assert.Equal((1, "ETH", true), (ethereum.Id, ethereum.BaseCurrency, ethereum.IsBlockchain));
        Assert.Equal([(1, "Twitter", "t.png", "https://t", "eth-t", "https://t/eth"), (2, "Discord", "d.png", "https://d", "eth-d", "https://d/eth")],
            ethereum.Socials.Select(s => (s.DisplayOrder, s.ServiceName, s.ServiceLogoURL, s.ServiceURL, s.UserName, s.UserURL)));
        Assert.Equal("visa", (await platforms.GetByIdAsync(2)).Name);
        Assert.Equal(["Twitter", "Discord"], (await platforms.GetPlatformSymbolByNameAsync("ethereum")).Socials.Select(s => s.ServiceName));
        Assert.Equal(2, await platforms.GetShardPlatformIDByName(Cs, "visa"));
    }

    /// <summary>
    /// Only path p counts: Jan 1 has two sales of 2 and 3 (volume 5) and Feb 3 one of 4, which also
    /// give the monthly totals; the q sale is left out.
    /// </summary>
    [Fact]
    public async Task CollectionSaleSummaries()
    {
        Harness.Sql("DELETE FROM sales; INSERT INTO sales VALUES ('p','1','0xc',2,'2030-01-01 10:00'), ('p','2','0xc',3,'2030-01-01 18:00'), ('p','3','0xc',4,'2030-02-03'), ('q','4','0xq',8,'2030-01-01')");
        var summaries = Harness.Resolve<ISaleSummaryRepository>();

        Assert.Equal([(D(1, 1), 2, 5m), (D(2, 3), 1, 4m)], (await summaries.GetDailyCollectionSaleSummariesAsync("p")).Select(s => (s.Date, s.SaleCount, s.Volume)));
        Assert.Equal([(D(1, 1), 2, 5m), (D(2, 1), 1, 4m)], (await summaries.GetMonthlyCollectionSaleSummariesAsync("p")).Select(s => (s.Month, s.SaleCount, s.Volume)));
    }

    /// <summary>
    /// Token 1 of collection p has two sales, 2 on Jan 1 and 3 on Jan 5; the token 1 sale under q
    /// is left out, and each result carries PlatformId 7 from the model.
    /// </summary>
    [Fact]
    public async Task TokenSales()
    {
        Harness.Sql("DELETE FROM sales; INSERT INTO sales VALUES ('p','1','0xc',2,'2030-01-01'), ('p','1','0xc',3,'2030-01-05'), ('p','2','0xc',9,'2030-01-02'), ('q','1','0xq',4,'2030-01-03')");
        var collection = new CollectionWithAddressModel { CollectionId = "p", ConnectionString = Cs, PlatformId = 7 };
        Assert.Equal([("1", 2m, D(1, 1), 7), ("1", 3m, D(1, 5), 7)], (await Harness.Resolve<ISalesRepository>().GetTokenSalesAsync(collection, "1", "0xc")).Select(s => (s.TokenId, s.Price, s.SoldOn, s.PlatformId)));
    }

    [Fact]
    public async Task ShardConnections()
    {
        Harness.Sql("DELETE FROM shards; INSERT INTO shards VALUES (4,'shard4','data source=shard4')");
        Assert.Equal([(4, "shard4", "data source=shard4")], (await Harness.Resolve<IShardRepository>().GetAllAsync()).Select(s => (s.Id, s.Name, s.ConnectionString)));
    }

    [Fact]
    public async Task SocialServices()
    {
        Harness.Sql("DELETE FROM socialServices; INSERT INTO socialServices VALUES (1,'Twitter','t.png','https://t')");
        Assert.Equal([(1, "Twitter", "t.png")], (await Harness.Resolve<ISocialServiceRepository>().GetSocialServicesAsync()).Select(s => (s.Id, s.Name, s.LogoURL)));
    }
}
