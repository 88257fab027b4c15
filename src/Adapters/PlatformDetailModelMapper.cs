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
            var itrMain = socials.First();

            // For example, rows with DisplayOrder 2 and then 1 give platform fields from the
            // order-2 row and Socials ordered 1, 2. OrderBy is stable, so equal DisplayOrder
            // values keep their input order. ToList builds Socials at once, so the model no longer
            // depends on the input sequence.
            return new PlatformDetailModel
            {
                Id = itrMain.PlatformId,
                Name = itrMain.Name,
                WebsiteURL = itrMain.WebsiteURL,
                PreviousName = itrMain.PreviousName,
                DisplayName = itrMain.DisplayName,
                Description = itrMain.Description,
                BaseCurrency = itrMain.BaseCurrency,
                IsTestNet = itrMain.IsTestNet,
                IsPaid = itrMain.IsPaid,
                AbiEndpointURL = itrMain.AbiEndpointURL,
                CrawlBlockBatch = itrMain.CrawlBlockBatch,
                CrawlBlockBatchMax = itrMain.CrawlBlockBatchMax,
                CrawlBlockLiveMaxRange = itrMain.CrawlBlockLiveMaxRange,
                MinimumValidTransactionAmount = itrMain.MinimumValidTransactionAmount,
                NewCollectionConfigurationTemplate = itrMain.NewCollectionConfigurationTemplate,
                NewContractShardConnectionString = itrMain.NewContractShardConnectionString,
                S3BlockWithTransactionsBucketName = itrMain.S3BlockWithTransactionsBucketName,
                Web3EndpointNotes = itrMain.Web3EndpointNotes,
                Web3EndpointURL = itrMain.Web3EndpointURL,
                Web3EndpointURLDeepCrawl = itrMain.Web3EndpointURLDeepCrawl,
                Web3EndpointURLRequestHeaders = itrMain.Web3EndpointURLRequestHeaders,
                VisibleInSalesListings = itrMain.VisibleInSalesListings,
                IconURL = itrMain.IconURL,
                SmallIconURL = itrMain.SmallIconURL,
                BlockExplorer = itrMain.BlockExplorer,
                AddressExplorer = itrMain.AddressExplorer,
                IsBlockchain = itrMain.IsBlockchain,
                IsEVM = itrMain.IsEVM,
                TxnURL = itrMain.TxnURL,
                AddressURL = itrMain.AddressURL,
                ForceSaleSummaryCalculation = itrMain.ForceSaleSummaryCalculation,
                UpdatedOn = itrMain.UpdatedOn,
                DefaultShardConnectionString = itrMain.DefaultShardConnectionString,
                DefaultShardId = itrMain.DefaultShardId,
                IsShowInRankings = itrMain.IsShowInRankings,
                TransferThreshold = itrMain.TransferThreshold,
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
