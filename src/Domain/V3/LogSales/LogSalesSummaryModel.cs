/*
 * Sale count and volume of one product path.
 */
namespace WelbeRex.Core.Infrastructure.Domain.V3.LogSales
{
    public class LogSalesSummaryModel
    {
        public string ProductPath { get; set; }
        public int SaleCount { get; set; }
        public decimal Volume { get; set; }
    }
}
