/*
 * Turns the rows for one platform into a single PlatformDetailModel. Each row repeats the
 * platform's columns next to one social link. The platform fields are copied from the first row.
 * The social links are sorted by DisplayOrder and converted to PlatformSocialModel entries. An
 * empty input yields null instead of a model.
 */
using WelbeRex.Core.Infrastructure.Domain.Platforms;
using System.Collections.Generic;
using System.Linq;

namespace WelbeRex.Core.Infrastructure.SQL.Adapters
{
    public static class PlatformDetailModelMapper
    {
        /// <summary>
        /// socials is enumerated three times: by Any, by First and by the ordered projection. A
        /// lazily evaluated query would therefore run again each time, and a null argument throws
        /// from Any. Nothing checks that all rows carry the same PlatformId.
        /// </summary>
        public static PlatformDetailModel Map(IEnumerable<PlatformSocial> socials)
        {
            if (!socials.Any())
                return null;

            // The platform columns are taken to be equal in every row, so the first row in input
            // order stands for all of them.
            var firstRow = socials.First();

            // For example, rows with DisplayOrder 2 and then 1 give platform fields from the
            // order-2 row and Socials ordered 1, 2. OrderBy is stable, so equal DisplayOrder
            // values keep their input order. ToList builds Socials at once, so the model no longer
            // depends on the input sequence.
            return new PlatformDetailModel
            {
                Id = firstRow.PlatformId,
                Name = firstRow.Name,
                WebsiteURL = firstRow.WebsiteURL,
                PreviousName = firstRow.PreviousName,
                DisplayName = firstRow.DisplayName,
                Description = firstRow.Description,
                BaseCurrency = firstRow.BaseCurrency,
                IsTestNet = firstRow.IsTestNet,
                IsPaid = firstRow.IsPaid,
                AbiEndpointURL = firstRow.AbiEndpointURL,
                CrawlBlockBatch = firstRow.CrawlBlockBatch,
                CrawlBlockBatchMax = firstRow.CrawlBlockBatchMax,
                CrawlBlockLiveMaxRange = firstRow.CrawlBlockLiveMaxRange,
                MinimumValidTransactionAmount = firstRow.MinimumValidTransactionAmount,
                NewCollectionConfigurationTemplate = firstRow.NewCollectionConfigurationTemplate,
                NewContractShardConnectionString = firstRow.NewContractShardConnectionString,
                S3BlockWithTransactionsBucketName = firstRow.S3BlockWithTransactionsBucketName,
                Web3EndpointNotes = firstRow.Web3EndpointNotes,
                Web3EndpointURL = firstRow.Web3EndpointURL,
                Web3EndpointURLDeepCrawl = firstRow.Web3EndpointURLDeepCrawl,
                Web3EndpointURLRequestHeaders = firstRow.Web3EndpointURLRequestHeaders,
                VisibleInSalesListings = firstRow.VisibleInSalesListings,
                IconURL = firstRow.IconURL,
                SmallIconURL = firstRow.SmallIconURL,
                BlockExplorer = firstRow.BlockExplorer,
                AddressExplorer = firstRow.AddressExplorer,
                IsBlockchain = firstRow.IsBlockchain,
                IsEVM = firstRow.IsEVM,
                TxnURL = firstRow.TxnURL,
                AddressURL = firstRow.AddressURL,
                ForceSaleSummaryCalculation = firstRow.ForceSaleSummaryCalculation,
                UpdatedOn = firstRow.UpdatedOn,
                DefaultShardConnectionString = firstRow.DefaultShardConnectionString,
                DefaultShardId = firstRow.DefaultShardId,
                IsShowInRankings = firstRow.IsShowInRankings,
                TransferThreshold = firstRow.TransferThreshold,
                Socials = socials
                .OrderBy(t => t.DisplayOrder)
                .Select(social => new PlatformSocialModel
                {
                    DisplayOrder = social.DisplayOrder,
                    ServiceLogoURL = social.ServiceLogoURL,
                    ServiceName = social.ServiceName,
                    ServiceURL = social.ServiceURL,
                    UserName = social.UserName,
                    UserURL = social.UserURL
                }).ToList()
            };
        }

    }
}
