/*
 * The name recorded for an address on a platform.
 */
namespace WelbeRex.Core.Infrastructure.Domain.OwnerNames
{
    public class OwnerNameLookup
    {
        public string Address { get; set; }
        public string Platform { get; set; }
        public string Name { get; set; }
    }
}
