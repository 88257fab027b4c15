-- SQL Server stand-in: MariaDB schema with the tables and the routines the repositories call.
-- Loaded into the database prepare.sh names. Routine `schema.name` stands for [schema].[name].
-- Tables: platforms, socialServices, platformSocials, shards, indexes, marketplaces, ownerNames,
-- transactions, airdropAllocations, airdropTwitterHandles, collections, sales, tokens, transfers,
-- ownerTokenHistory, marketCaps, topPrimarySetItemsLabels, topNamesLabels.
-- A table-valued parameter arrives as JSON rows: [["v1"],["v2"]]. A NULL filter means no filter.
DROP VIEW IF EXISTS platformSocialRows;
DROP TABLE IF EXISTS platforms, socialServices, platformSocials, shards, indexes, marketplaces,
 ownerNames, transactions, airdropAllocations, airdropTwitterHandles, collections, sales, tokens,
 transfers, ownerTokenHistory, marketCaps, topPrimarySetItemsLabels, topNamesLabels;

CREATE TABLE platforms (Id INT AUTO_INCREMENT PRIMARY KEY, Name VARCHAR(100), WebsiteURL TEXT,
 PreviousName TEXT, DisplayName TEXT, Description TEXT, BaseCurrency TEXT, IsTestNet BOOL, IsPaid BOOL,
 AbiEndpointURL TEXT, CrawlBlockBatch INT, CrawlBlockBatchMax INT, CrawlBlockLiveMaxRange INT,
 MinimumValidTransactionAmount DECIMAL(18,2), NewCollectionConfigurationTemplate TEXT,
 NewContractShardConnectionString TEXT, S3BlockWithTransactionsBucketName TEXT, Web3EndpointNotes TEXT,
 Web3EndpointURL TEXT, Web3EndpointURLDeepCrawl TEXT, Web3EndpointURLRequestHeaders TEXT,
 VisibleInSalesListings BOOL, IconURL TEXT, SmallIconURL TEXT, BlockExplorer TEXT, AddressExplorer TEXT,
 IsBlockchain BOOL, IsEVM BOOL, TxnURL TEXT, AddressURL TEXT, ForceSaleSummaryCalculation BOOL,
 UpdatedOn DATETIME, DefaultShardConnectionString TEXT, DefaultShardId INT, IsShowInRankings BOOL,
 TransferThreshold INT);
CREATE TABLE socialServices (Id INT AUTO_INCREMENT PRIMARY KEY, Name TEXT, LogoURL TEXT, URL TEXT);
CREATE TABLE platformSocials (platformId INT, socialServiceId INT, displayOrder INT, userName TEXT, userURL TEXT);
CREATE TABLE shards (id INT AUTO_INCREMENT PRIMARY KEY, name TEXT, connectionString TEXT);
CREATE TABLE indexes (id INT AUTO_INCREMENT PRIMARY KEY, name TEXT);
CREATE TABLE marketplaces (id INT AUTO_INCREMENT PRIMARY KEY, name TEXT, contractAddress VARCHAR(100));
CREATE TABLE ownerNames (address VARCHAR(100), platform VARCHAR(100), name TEXT);
-- money that gets summed is DECIMAL(16,2), so a SUM stays within SQL Server's 38 digits
CREATE TABLE transactions (platform VARCHAR(100), transactedOn DATETIME, amount DECIMAL(16,2));
CREATE TABLE airdropAllocations (address VARCHAR(100), platform VARCHAR(100), allocation DECIMAL(16,2), allocatedOn DATETIME);
CREATE TABLE airdropTwitterHandles (twitterHandle VARCHAR(100));
CREATE TABLE collections (productPath VARCHAR(200), name TEXT, platform VARCHAR(100), contractAddress VARCHAR(100),
 isShow BOOL, isEnabled BOOL, databaseTypeId INT, configuration TEXT);
CREATE TABLE sales (productPath VARCHAR(200), tokenId VARCHAR(100), contractAddress VARCHAR(100), price DECIMAL(16,2), soldOn DATETIME);
CREATE TABLE tokens (tokenId VARCHAR(100), name TEXT, setName TEXT, series TEXT, ownerAddress VARCHAR(100), isPrimary BOOL);
CREATE TABLE transfers (productPath VARCHAR(200), tokenId VARCHAR(100), contractAddress VARCHAR(100), platform VARCHAR(100),
 platformId INT, fromAddress VARCHAR(100), toAddress VARCHAR(100), transferredOn DATETIME);
CREATE TABLE ownerTokenHistory (address VARCHAR(100), `interval` VARCHAR(20), date DATE, tokenCount INT);
CREATE TABLE marketCaps (`interval` VARCHAR(20), date DATE, marketCap DECIMAL(18,2));
CREATE TABLE topPrimarySetItemsLabels (PrimarySetItemLabel TEXT, TopPrimarySetItemsLabel TEXT);
CREATE TABLE topNamesLabels (NameLabel TEXT, TopNamesLabel TEXT);

-- one row per social link of a platform (a platform without links gives one row of NULL links)
CREATE VIEW platformSocialRows AS SELECT p.Id PlatformId, p.*, s.displayOrder DisplayOrder, v.Name ServiceName,
 v.LogoURL ServiceLogoURL, v.URL ServiceURL, s.userName UserName, s.userURL UserURL
 FROM platforms p LEFT JOIN (platformSocials s JOIN socialServices v ON v.Id = s.socialServiceId) ON s.platformId = p.Id;

DROP PROCEDURE IF EXISTS `api.getAllPlatforms`;
CREATE PROCEDURE `api.getAllPlatforms`() SELECT * FROM platforms p ORDER BY p.Id;
DROP PROCEDURE IF EXISTS `api.getAllBlockchainsAndBlockchainDetails`;
CREATE PROCEDURE `api.getAllBlockchainsAndBlockchainDetails`() SELECT * FROM platforms p WHERE p.IsBlockchain ORDER BY p.Id;
DROP PROCEDURE IF EXISTS `api.getPlatformByName`;
CREATE PROCEDURE `api.getPlatformByName`(platformName VARCHAR(100))
 SELECT * FROM platformSocialRows r WHERE r.Name = platformName;
DROP PROCEDURE IF EXISTS `api.getPlatformById`;
CREATE PROCEDURE `api.getPlatformById`(platformId INT)
 SELECT * FROM platformSocialRows r WHERE r.PlatformId = platformId;
DROP PROCEDURE IF EXISTS `app.getPlatformSymbol`;
CREATE PROCEDURE `app.getPlatformSymbol`(platform VARCHAR(100))
 SELECT * FROM platformSocialRows r WHERE r.Name = platform;
DROP FUNCTION IF EXISTS `crawler.getPlatformIDByName`;
CREATE FUNCTION `crawler.getPlatformIDByName`(PLATFORM VARCHAR(100)) RETURNS INT READS SQL DATA
 RETURN IFNULL((SELECT p.Id FROM platforms p WHERE p.Name = PLATFORM LIMIT 1), 0);
DROP PROCEDURE IF EXISTS `app.getAllConnectionStrings`;
CREATE PROCEDURE `app.getAllConnectionStrings`() SELECT * FROM shards s ORDER BY s.id;
DROP PROCEDURE IF EXISTS `api.getAvailableIndexes`;
CREATE PROCEDURE `api.getAvailableIndexes`() SELECT * FROM indexes i ORDER BY i.id;
DROP PROCEDURE IF EXISTS `api.getMarketplaceByContractAddress`;
CREATE PROCEDURE `api.getMarketplaceByContractAddress`(marketplaceContractAddress VARCHAR(100))
 SELECT * FROM marketplaces m WHERE m.contractAddress = marketplaceContractAddress;
DROP PROCEDURE IF EXISTS `api.getOwnerName`;
CREATE PROCEDURE `api.getOwnerName`(address VARCHAR(100), platform VARCHAR(100))
 SELECT * FROM ownerNames o WHERE o.address = address AND (platform IS NULL OR o.platform = platform);

-- airdrop
DROP PROCEDURE IF EXISTS `airdrop.allocationChecker`;
CREATE PROCEDURE `airdrop.allocationChecker`(address VARCHAR(100), platform VARCHAR(100))
 SELECT * FROM airdropAllocations a WHERE a.address = address AND (platform IS NULL OR a.platform = platform);
DROP PROCEDURE IF EXISTS `airdrop.generateSnapshot`;
CREATE PROCEDURE `airdrop.generateSnapshot`(startDate DATETIME(3), endDate DATETIME(3))
 SELECT startDate StartDate, endDate EndDate, COUNT(DISTINCT a.address) AddressCount, SUM(a.allocation) TotalAllocation
 FROM airdropAllocations a WHERE a.allocatedOn BETWEEN startDate AND endDate;
DROP PROCEDURE IF EXISTS `airdrop.checkerTwitterHandle`;
CREATE PROCEDURE `airdrop.checkerTwitterHandle`(twitterHandle VARCHAR(100))
 SELECT h.twitterHandle FROM airdropTwitterHandles h WHERE h.twitterHandle = twitterHandle;

-- transaction summaries: date ranges cover whole days (start day to end day), time ranges are exact
DROP PROCEDURE IF EXISTS `api.getPlatformMonthlySummaries_blockchain`;
CREATE PROCEDURE `api.getPlatformMonthlySummaries_blockchain`(platform VARCHAR(100), startDate DATETIME(3), endDate DATETIME(3))
 SELECT DATE(t.transactedOn) - INTERVAL DAY(t.transactedOn) - 1 DAY `Month`, COUNT(*) TransactionCount, SUM(t.amount) Volume
 FROM transactions t WHERE t.platform = platform AND DATE(t.transactedOn) BETWEEN DATE(startDate) AND DATE(endDate) GROUP BY 1 ORDER BY 1;
DROP PROCEDURE IF EXISTS `api.getPlatformDailySummaries_blockchain`;
CREATE PROCEDURE `api.getPlatformDailySummaries_blockchain`(platform VARCHAR(100), startDate DATETIME(3), endDate DATETIME(3))
 SELECT DATE(t.transactedOn) `Date`, COUNT(*) TransactionCount, SUM(t.amount) Volume
 FROM transactions t WHERE t.platform = platform AND DATE(t.transactedOn) BETWEEN DATE(startDate) AND DATE(endDate) GROUP BY 1 ORDER BY 1;
DROP PROCEDURE IF EXISTS `api.getPlatformBucketSummaries_blockchain`;
CREATE PROCEDURE `api.getPlatformBucketSummaries_blockchain`(platform VARCHAR(100), startTime DATETIME(3), endTime DATETIME(3))
 SELECT DATE(t.transactedOn) + INTERVAL HOUR(t.transactedOn) HOUR BucketStart, COUNT(*) TransactionCount, SUM(t.amount) Volume
 FROM transactions t WHERE t.platform = platform AND t.transactedOn BETWEEN startTime AND endTime GROUP BY 1 ORDER BY 1;
DROP PROCEDURE IF EXISTS `api.getGlobalMonthlySummaries`;
CREATE PROCEDURE `api.getGlobalMonthlySummaries`(startDate DATETIME(3), endDate DATETIME(3))
 SELECT DATE(t.transactedOn) - INTERVAL DAY(t.transactedOn) - 1 DAY `Month`, COUNT(*) TransactionCount, SUM(t.amount) Volume
 FROM transactions t WHERE DATE(t.transactedOn) BETWEEN DATE(startDate) AND DATE(endDate) GROUP BY 1 ORDER BY 1;
DROP PROCEDURE IF EXISTS `api.getGlobalWeeklySummaries`;
CREATE PROCEDURE `api.getGlobalWeeklySummaries`(startDate DATETIME(3), endDate DATETIME(3))
 SELECT DATE(t.transactedOn) - INTERVAL WEEKDAY(t.transactedOn) DAY WeekStart, COUNT(*) TransactionCount, SUM(t.amount) Volume
 FROM transactions t WHERE DATE(t.transactedOn) BETWEEN DATE(startDate) AND DATE(endDate) GROUP BY 1 ORDER BY 1;
DROP PROCEDURE IF EXISTS `api.getGlobalDailySummaries`;
CREATE PROCEDURE `api.getGlobalDailySummaries`(startDate DATETIME(3), endDate DATETIME(3))
 SELECT DATE(t.transactedOn) `Date`, COUNT(*) TransactionCount, SUM(t.amount) Volume
 FROM transactions t WHERE DATE(t.transactedOn) BETWEEN DATE(startDate) AND DATE(endDate) GROUP BY 1 ORDER BY 1;
DROP PROCEDURE IF EXISTS `api.getGlobalBucketSummaries`;
CREATE PROCEDURE `api.getGlobalBucketSummaries`(startTime DATETIME(3), endTime DATETIME(3))
 SELECT DATE(t.transactedOn) + INTERVAL HOUR(t.transactedOn) HOUR BucketStart, COUNT(*) TransactionCount, SUM(t.amount) Volume
 FROM transactions t WHERE t.transactedOn BETWEEN startTime AND endTime GROUP BY 1 ORDER BY 1;
DROP PROCEDURE IF EXISTS `api.getGlobalYearlySummaries`;
CREATE PROCEDURE `api.getGlobalYearlySummaries`()
 SELECT YEAR(t.transactedOn) `Year`, COUNT(*) TransactionCount, SUM(t.amount) Volume FROM transactions t GROUP BY 1 ORDER BY 1;
DROP PROCEDURE IF EXISTS `api.getGlobalIntervalSummary`;
CREATE PROCEDURE `api.getGlobalIntervalSummary`(`interval` INT)
 SELECT `interval` `Interval`, COUNT(*) TransactionCount, SUM(t.amount) Volume
 FROM transactions t WHERE t.transactedOn BETWEEN NOW() - INTERVAL `interval` DAY AND NOW();
DROP PROCEDURE IF EXISTS `api.getGlobalAllTimeSummary`;
CREATE PROCEDURE `api.getGlobalAllTimeSummary`() SELECT COUNT(*) TransactionCount, SUM(t.amount) Volume FROM transactions t;

-- collection settings
DROP PROCEDURE IF EXISTS `api.collectionDetails`;
CREATE PROCEDURE `api.collectionDetails`(productPath VARCHAR(200), isShow BOOL, isEnabled BOOL)
 SELECT * FROM collections c WHERE c.productPath = productPath
 AND (isShow IS NULL OR c.isShow = isShow) AND (isEnabled IS NULL OR c.isEnabled = isEnabled);
DROP PROCEDURE IF EXISTS `app.CollectionsPaginated`;
CREATE PROCEDURE `app.CollectionsPaginated`(`Offset` INT, `Limit` INT)
 SELECT * FROM collections c ORDER BY c.productPath LIMIT `Limit` OFFSET `Offset`;
DROP PROCEDURE IF EXISTS `crawler.getProductPathFromContractAddress`;
CREATE PROCEDURE `crawler.getProductPathFromContractAddress`(address VARCHAR(100), platform VARCHAR(100))
 SELECT c.productPath FROM collections c WHERE c.contractAddress = address AND (platform IS NULL OR c.platform = platform);
DROP PROCEDURE IF EXISTS `app.isShowCollections`;
CREATE PROCEDURE `app.isShowCollections`(isShow BOOL, databaseTypeId INT, platform VARCHAR(100))
 SELECT * FROM collections c WHERE (isShow IS NULL OR c.isShow = isShow)
 AND (databaseTypeId IS NULL OR c.databaseTypeId = databaseTypeId) AND (platform IS NULL OR c.platform = platform) ORDER BY c.productPath;
DROP PROCEDURE IF EXISTS `app.getContractAddressDetails`;
CREATE PROCEDURE `app.getContractAddressDetails`(platform VARCHAR(100), contractAddress VARCHAR(100), productPath VARCHAR(200),
 `offset` INT, `limit` INT, databaseTypeId INT, isShow BOOL)
 SELECT * FROM collections c WHERE (platform IS NULL OR c.platform = platform)
 AND (contractAddress IS NULL OR c.contractAddress = contractAddress) AND (productPath IS NULL OR c.productPath = productPath)
 AND (databaseTypeId IS NULL OR c.databaseTypeId = databaseTypeId) AND (isShow IS NULL OR c.isShow = isShow)
 ORDER BY c.productPath LIMIT `limit` OFFSET `offset`;
DROP PROCEDURE IF EXISTS `api.getProductConfigByPath`;
CREATE PROCEDURE `api.getProductConfigByPath`(productPath VARCHAR(200))
 SELECT c.productPath ProductPath, c.configuration Configuration FROM collections c WHERE c.productPath = productPath;

-- sales
DROP PROCEDURE IF EXISTS `app.getSalesSummaryByProductPath`;
CREATE PROCEDURE `app.getSalesSummaryByProductPath`(productPaths LONGTEXT)
 SELECT s.productPath ProductPath, COUNT(*) SaleCount, SUM(s.price) Volume FROM sales s WHERE s.productPath IN
 (SELECT t.p FROM JSON_TABLE(productPaths, '$[*]' COLUMNS (p VARCHAR(200) PATH '$[0]')) t) GROUP BY 1 ORDER BY 1;
DROP PROCEDURE IF EXISTS `web.getRecentSalesOffsetAt`;
CREATE PROCEDURE `web.getRecentSalesOffsetAt`(productPaths LONGTEXT, `limit` INT, offsetAt DATETIME(3), startAt DATETIME(3), endAt DATETIME(3))
 SELECT * FROM sales s WHERE s.productPath IN
 (SELECT t.p FROM JSON_TABLE(productPaths, '$[*]' COLUMNS (p VARCHAR(200) PATH '$[0]')) t)
 AND (startAt IS NULL OR s.soldOn >= startAt) AND (endAt IS NULL OR s.soldOn <= endAt)
 AND (offsetAt IS NULL OR s.soldOn < offsetAt) ORDER BY s.soldOn DESC LIMIT `limit`;
DROP PROCEDURE IF EXISTS `api.getcollectionDailySalesSummaries`;
CREATE PROCEDURE `api.getcollectionDailySalesSummaries`(productPath VARCHAR(200))
 SELECT DATE(s.soldOn) `Date`, COUNT(*) SaleCount, SUM(s.price) Volume FROM sales s WHERE s.productPath = productPath GROUP BY 1 ORDER BY 1;
DROP PROCEDURE IF EXISTS `api.getcollectionMonthlySummaries`;
CREATE PROCEDURE `api.getcollectionMonthlySummaries`(productPath VARCHAR(200))
 SELECT DATE(s.soldOn) - INTERVAL DAY(s.soldOn) - 1 DAY `Month`, COUNT(*) SaleCount, SUM(s.price) Volume
 FROM sales s WHERE s.productPath = productPath GROUP BY 1 ORDER BY 1;
DROP PROCEDURE IF EXISTS `web.getTokenSales`;
CREATE PROCEDURE `web.getTokenSales`(productPath VARCHAR(200), tokenId VARCHAR(100), address VARCHAR(100))
 SELECT * FROM sales s WHERE s.productPath = productPath AND s.tokenId = tokenId
 AND (address IS NULL OR s.contractAddress = address) ORDER BY s.soldOn;

-- transfers
DROP PROCEDURE IF EXISTS `api.getTokenTransfersByCollectionByTime`;
CREATE PROCEDURE `api.getTokenTransfersByCollectionByTime`(productPath VARCHAR(200), startAt DATETIME(3), endAt DATETIME(3), `limit` INT, `offset` INT)
 SELECT * FROM transfers r WHERE r.productPath = productPath AND r.transferredOn BETWEEN startAt AND endAt
 ORDER BY r.transferredOn LIMIT `limit` OFFSET `offset`;
DROP PROCEDURE IF EXISTS `api.getTokenTransfers`;
CREATE PROCEDURE `api.getTokenTransfers`(productPath VARCHAR(200), tokenId VARCHAR(100), address VARCHAR(100))
 SELECT * FROM transfers r WHERE r.productPath = productPath AND r.tokenId = tokenId
 AND (address IS NULL OR r.contractAddress = address) ORDER BY r.transferredOn;
DROP PROCEDURE IF EXISTS `api.getTokenTransfersByOwnerAddress`;
CREATE PROCEDURE `api.getTokenTransfersByOwnerAddress`(platform VARCHAR(100), ownerAddress VARCHAR(100))
 SELECT * FROM transfers r WHERE (platform IS NULL OR r.platform = platform)
 AND ownerAddress IN (r.fromAddress, r.toAddress) ORDER BY r.transferredOn;

-- a collection's own database (one collection per database, so no product path filter)
DROP PROCEDURE IF EXISTS api_getMarketCapOverTime;
CREATE PROCEDURE api_getMarketCapOverTime(`interval` VARCHAR(20))
 SELECT m.date `Date`, m.marketCap MarketCap FROM marketCaps m WHERE m.`interval` = `interval` ORDER BY m.date;
DROP PROCEDURE IF EXISTS api_getTopSetsCSV;
CREATE PROCEDURE api_getTopSetsCSV(start INT, number INT)
 SELECT k.setName SetName, SUM(s.price) Volume FROM tokens k JOIN sales s ON s.tokenId = k.tokenId
 GROUP BY 1 ORDER BY 2 DESC, 1 LIMIT number OFFSET start;
DROP PROCEDURE IF EXISTS api_getTopSeriesCSV;
CREATE PROCEDURE api_getTopSeriesCSV(start INT, number INT)
 SELECT k.series Series, SUM(s.price) Volume FROM tokens k JOIN sales s ON s.tokenId = k.tokenId
 GROUP BY 1 ORDER BY 2 DESC, 1 LIMIT number OFFSET start;
DROP PROCEDURE IF EXISTS api_getTopOwnersCSV;
CREATE PROCEDURE api_getTopOwnersCSV(start INT, number INT)
 SELECT k.ownerAddress OwnerAddress, COUNT(*) TokenCount FROM tokens k GROUP BY 1 ORDER BY 2 DESC, 1 LIMIT number OFFSET start;
DROP PROCEDURE IF EXISTS api_getTokensCSV;
CREATE PROCEDURE api_getTokensCSV(dataTable LONGTEXT)
 SELECT * FROM tokens k WHERE k.tokenId IN (SELECT t.id FROM JSON_TABLE(dataTable, '$[*]' COLUMNS (id VARCHAR(100) PATH '$[0]')) t)
 ORDER BY k.tokenId;
DROP PROCEDURE IF EXISTS api_getOwnerCSV;
CREATE PROCEDURE api_getOwnerCSV(address VARCHAR(100))
 SELECT k.ownerAddress Address, COUNT(DISTINCT k.tokenId) TokenCount, SUM(s.price) Volume
 FROM tokens k LEFT JOIN sales s ON s.tokenId = k.tokenId WHERE k.ownerAddress = address GROUP BY 1;
DROP PROCEDURE IF EXISTS api_getOwnerCSVOverTime;
CREATE PROCEDURE api_getOwnerCSVOverTime(address VARCHAR(100), `interval` VARCHAR(20))
 SELECT h.date `Date`, h.tokenCount TokenCount FROM ownerTokenHistory h
 WHERE h.address = address AND h.`interval` = `interval` ORDER BY h.date;
DROP PROCEDURE IF EXISTS api_getTopTokensCSV;
CREATE PROCEDURE api_getTopTokensCSV(start INT, num INT, series VARCHAR(200), setName VARCHAR(200))
 SELECT k.tokenId TokenId, k.name Name, MAX(s.price) Price FROM tokens k JOIN sales s ON s.tokenId = k.tokenId
 WHERE (series IS NULL OR k.series = series) AND (setName IS NULL OR k.setName = setName)
 GROUP BY 1, 2 ORDER BY 3 DESC, 1 LIMIT num OFFSET start;
DELIMITER //
DROP PROCEDURE IF EXISTS api_getTopPrimarySetItemsCSV//
CREATE PROCEDURE api_getTopPrimarySetItemsCSV(start INT, number INT) BEGIN
 SELECT k.name Name, SUM(s.price) Volume FROM tokens k JOIN sales s ON s.tokenId = k.tokenId WHERE k.isPrimary
 GROUP BY 1 ORDER BY 2 DESC, 1 LIMIT number OFFSET start;
 SELECT * FROM topPrimarySetItemsLabels;
END//
DROP PROCEDURE IF EXISTS api_getTopNamesCSV//
CREATE PROCEDURE api_getTopNamesCSV(start INT, number INT) BEGIN
 SELECT k.name Name, SUM(s.price) Volume FROM tokens k JOIN sales s ON s.tokenId = k.tokenId
 GROUP BY 1 ORDER BY 2 DESC, 1 LIMIT number OFFSET start;
 SELECT * FROM topNamesLabels;
END//
DELIMITER ;
