/*
 * Platform records. PlatformFields holds the platform columns once; Platform and
 * PlatformDetailModel add the Id, PlatformSocial adds the PlatformId and one social link per row,
 * which PlatformDetailModelMapper folds into PlatformDetailModel.Socials.
 */
using System;
using System.Collections.Generic;

namespace WelbeRex.Core.Infrastructure.Domain.Platforms
{
    public abstract class PlatformFields
    {
        public string Name { get; set; }
        public string WebsiteURL { get; set; }
        public string PreviousName { get; set; }
        public string DisplayName { get; set; }
        public string Description { get; set; }
        public string BaseCurrency { get; set; }
        public bool IsTestNet { get; set; }
        public bool IsPaid { get; set; }
        public string AbiEndpointURL { get; set; }
        public int CrawlBlockBatch { get; set; }
        public int CrawlBlockBatchMax { get; set; }
        public int CrawlBlockLiveMaxRange { get; set; }
        public decimal MinimumValidTransactionAmount { get; set; }
        public string NewCollectionConfigurationTemplate { get; set; }
        public string NewContractShardConnectionString { get; set; }
        public string S3BlockWithTransactionsBucketName { get; set; }
        public string Web3EndpointNotes { get; set; }
        public string Web3EndpointURL { get; set; }
        public string Web3EndpointURLDeepCrawl { get; set; }
        public string Web3EndpointURLRequestHeaders { get; set; }
        public bool VisibleInSalesListings { get; set; }
        public string IconURL { get; set; }
        public string SmallIconURL { get; set; }
        public string BlockExplorer { get; set; }
        public string AddressExplorer { get; set; }
        public bool IsBlockchain { get; set; }
        public bool IsEVM { get; set; }
        public string TxnURL { get; set; }
        public string AddressURL { get; set; }
        public bool ForceSaleSummaryCalculation { get; set; }
        public DateTime? UpdatedOn { get; set; }
        public string DefaultShardConnectionString { get; set; }
        public int? DefaultShardId { get; set; }
        public bool IsShowInRankings { get; set; }
        public int? TransferThreshold { get; set; }
    }

    public class Platform : PlatformFields
    {
        public int Id { get; set; }
    }

    public class PlatformDetailModel : PlatformFields
    {
        public int Id { get; set; }
        public List<PlatformSocialModel> Socials { get; set; }
    }

    public class PlatformSocialModel
    {
        public int DisplayOrder { get; set; }
        public string ServiceName { get; set; }
        public string ServiceLogoURL { get; set; }
        public string ServiceURL { get; set; }
        public string UserName { get; set; }
        public string UserURL { get; set; }
    }

    public class PlatformSocial : PlatformFields
    {
        public int PlatformId { get; set; }
        public int DisplayOrder { get; set; }
        public string ServiceName { get; set; }
        public string ServiceLogoURL { get; set; }
        public string ServiceURL { get; set; }
        public string UserName { get; set; }
        public string UserURL { get; set; }
    }
}
