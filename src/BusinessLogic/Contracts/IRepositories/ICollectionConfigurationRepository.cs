/*
 * Collection settings from the default database and analytics from a collection's own database.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using WelbeRex.Core.Infrastructure.Domain.Collections;

namespace WelbeRex.Core.Infrastructure.BusinessLogic.Contracts.IRepositories
{
    public interface ICollectionConfigurationRepository
    {
        Task<CollectionConfigurations> GetByProductPathAsync(string productPath);
        Task<CollectionConfigurations> GetByProductPathAsync(string productPath, bool? isShow, bool? isEnabled);
        Task<IEnumerable<CollectionConfigurations>> GetAllPaginatedAsync(CollectionConfigurationParameters collectionConfigurationParameters);
        Task<string> GetProductPathByContractAddressAndPlatform(string address, string platform);
        Task<IEnumerable<CollectionConfigurations>> GetAllShownCollectionsAsync(int? databaseTypeId = default, string platform = null);
        Task<IEnumerable<CollectionContractAddressDetails>> GetContractAddressDetailsAsync(int offset, int limit,
            string platform = null, string contractAddress = null, string productPath = null,
            int? databaseTypeId = default, bool? isShow = true);
        Task<IEnumerable<MarketCapOvertimeModel>> GetMarketCapOvertimeAsync(string connectionString, string interval);
        Task<List<CollectionTopSetsCSVModel>> GetTopSetsCSVAsync(string connectionString, int start, int number);
        Task<List<CollectionTopSeriesCSVModel>> GetTopSeriesCSVAsync(string connectionString, int start, int number);
        Task<CollectionTopPrimarySetItemsModel> GetTopPrimarySetItemsCSVAsync(string connectionString, int start, int number);
        Task<CollectionGetTopNamesModel> GetTopNamesAsync(string connectionString, int start, int number);
        Task<List<CollectionTopOwnerModel>> GetTopOwnersAsync(string connectionString, int start, int number);
        Task<CollectionConfigurationByPath> GetCollectionConfigurationByPathAsync(string connectionString, string productPath);
    }
}
