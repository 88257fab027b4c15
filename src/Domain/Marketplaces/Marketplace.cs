/*
 * A marketplace and its contract address.
 */
namespace WelbeRex.Core.Infrastructure.Domain.Marketplaces
{
    public class Marketplace
    {
        public int Id { get; set; }
        public string Name { get; set; }
        public string ContractAddress { get; set; }
    }
}
