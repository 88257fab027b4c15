/*
 * One token row of the tokens CSV.
 */
namespace WelbeRex.Core.Infrastructure.Domain.V3.OwnerCollections
{
    public class OwnerCollectionDataModel
    {
        public string TokenId { get; set; }
        public string Name { get; set; }
        public string SetName { get; set; }
        public string Series { get; set; }
    }
}
