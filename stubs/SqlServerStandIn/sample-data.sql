-- SQL Server stand-in: sample rows for the MariaDB schema (schema.sql), enough for a runnable example.
INSERT INTO platforms (Id, Name, DisplayName, BaseCurrency, IsTestNet, IsPaid, IsBlockchain, IsEVM, VisibleInSalesListings,
 IsShowInRankings, CrawlBlockBatch, CrawlBlockBatchMax, CrawlBlockLiveMaxRange, MinimumValidTransactionAmount,
 WebsiteURL, TxnURL, AddressURL, UpdatedOn, DefaultShardId)
VALUES (1, 'ethereum', 'Ethereum', 'ETH', 0, 0, 1, 1, 1, 1, 100, 1000, 50, 0.01,
 'https://ethereum.example', 'https://explorer.example/tx/', 'https://explorer.example/address/', '2024-01-01', 1);
INSERT INTO socialServices (Id, Name, LogoURL, URL) VALUES
 (1, 'Twitter', 'https://logos.example/twitter.png', 'https://twitter.example'),
 (2, 'Discord', 'https://logos.example/discord.png', 'https://discord.example');
INSERT INTO platformSocials VALUES (1, 2, 2, 'eth-discord', 'https://discord.example/eth'),
 (1, 1, 1, 'ethereum', 'https://twitter.example/ethereum');
INSERT INTO shards VALUES (1, 'shard1', 'data source=127.0.0.1,1433;initial catalog=slamx;user id=standin;password=standin');
INSERT INTO indexes VALUES (1, 'Top 10');
INSERT INTO marketplaces VALUES (1, 'Sample Market', '0xmarket');
INSERT INTO ownerNames VALUES ('0xowner1', 'ethereum', 'alice');
INSERT INTO collections VALUES ('sample-collection', 'Sample Collection', 'ethereum', '0xcollection', 1, 1, 1, '{"currency":"ETH"}');
INSERT INTO transactions VALUES ('ethereum', NOW() - INTERVAL 1 HOUR, 10.50), ('ethereum', NOW() - INTERVAL 2 DAY, 4.25),
 ('ethereum', NOW() - INTERVAL 9 DAY, 7.00), ('ethereum', '2023-06-15 12:30', 1.00);
INSERT INTO tokens VALUES ('1', 'Alpha', 'Set A', 'Series 1', '0xowner1', 1), ('2', 'Beta', 'Set A', 'Series 1', '0xowner1', 0),
 ('3', 'Gamma', 'Set B', 'Series 2', '0xowner2', 1);
INSERT INTO sales VALUES ('sample-collection', '1', '0xcollection', 2.00, NOW() - INTERVAL 1 HOUR),
 ('sample-collection', '2', '0xcollection', 1.50, NOW() - INTERVAL 3 DAY),
 ('sample-collection', '3', '0xcollection', 5.00, NOW() - INTERVAL 6 DAY);
INSERT INTO transfers VALUES ('sample-collection', '1', '0xcollection', 'ethereum', 1, '0xowner2', '0xowner1', NOW() - INTERVAL 1 HOUR),
 ('sample-collection', '3', '0xcollection', 'ethereum', 1, '0xowner1', '0xowner2', NOW() - INTERVAL 6 DAY);
INSERT INTO airdropAllocations VALUES ('0xowner1', 'ethereum', 100.00, NOW() - INTERVAL 1 DAY);
INSERT INTO airdropTwitterHandles VALUES ('@alice');
INSERT INTO ownerTokenHistory VALUES ('0xowner1', 'week', CURDATE() - INTERVAL 7 DAY, 1), ('0xowner1', 'week', CURDATE(), 2);
INSERT INTO marketCaps VALUES ('week', CURDATE() - INTERVAL 7 DAY, 900.00), ('week', CURDATE(), 1000.00);
INSERT INTO topPrimarySetItemsLabels VALUES ('Primary item', 'Top primary set items');
INSERT INTO topNamesLabels VALUES ('Name', 'Top names');
