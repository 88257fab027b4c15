/*
 * Collection settings from the default database, and the sales and analytics rows read from a
 * collection's own database.
 */
using System;
using System.Collections.Generic;

namespace WelbeRex.Core.Infrastructure.Domain.Collections
{
    public class CollectionConfigurations
    {
        public string ProductPath { get; set; }
        public string Name { get; set; }
        public string Platform { get; set; }
        public string ContractAddress { get; set; }
        public bool IsShow { get; set; }
        public bool IsEnabled { get; set; }
        public int DatabaseTypeId { get; set; }
    }

    public class CollectionConfigurationParameters
    {
        public int Offset { get; set; }
        public int Limit { get; set; }
    }

    public class CollectionContractAddressDetails
    {
        public string ProductPath { get; set; }
        public string Platform { get; set; }
        public string ContractAddress { get; set; }
    }

    public class CollectionConfigurationByPath
    {
        public string ProductPath { get; set; }
        public string Configuration { get; set; }
    }

    public class CollectionWithAddressModel
    {
        public string CollectionId { get; set; }
        public string ConnectionString { get; set; }
        public int PlatformId { get; set; }
    }

    public class CollectionsSalesModel
    {
        public string ProductPath { get; set; }
        public string TokenId { get; set; }
        public decimal Price { get; set; }
        public DateTime SoldOn { get; set; }
    }

    public class CollectionSaleSummaryDaily
    {
        public DateTime Date { get; set; }
        public int SaleCount { get; set; }
        public decimal Volume { get; set; }
    }

    public class CollectionSaleSummaryMonthly
    {
        public DateTime Month { get; set; }
        public int SaleCount { get; set; }
        public decimal Volume { get; set; }
    }

    public class MarketCapOvertimeModel
    {
        public DateTime Date { get; set; }
        public decimal MarketCap { get; set; }
    }

    public class CollectionTopSetsCSVModel
    {
        public string SetName { get; set; }
        public decimal Volume { get; set; }
    }

    public class CollectionTopSeriesCSVModel
    {
        public string Series { get; set; }
        public decimal Volume { get; set; }
    }

    public class CollectionTopPrimaryItemsCSVModel
    {
        public string Name { get; set; }
        public decimal Volume { get; set; }
    }

    public class CollectionTopPrimarySetItemsModel
    {
        public List<CollectionTopPrimaryItemsCSVModel> Data { get; set; }
        public string PrimarySetItemsLabel { get; set; }
        public string TopPrimarySetItemsLabel { get; set; }
    }

    public class CollectionTopPrimarySetItemsModelLabels
    {
        public string PrimarySetItemLabel { get; set; }
        public string TopPrimarySetItemsLabel { get; set; }
    }

    public class CollectionTopNamesModel
    {
        public string Name { get; set; }
        public decimal Volume { get; set; }
    }

    public class CollectionGetTopNamesModel
    {
        public List<CollectionTopNamesModel> Data { get; set; }
        public string NameLabel { get; set; }
        public string TopNamesLabel { get; set; }
    }

    public class CollectionTopNamesModelLabels
    {
        public string NameLabel { get; set; }
        public string TopNamesLabel { get; set; }
    }

    public class CollectionTopOwnerModel
    {
        public string OwnerAddress { get; set; }
        public int TokenCount { get; set; }
    }
}
