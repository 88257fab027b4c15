/*
 * One available market index.
 */
namespace WelbeRex.Core.Infrastructure.Domain.NftIndexes
{
    public class Index
    {
        public int Id { get; set; }
        public string Name { get; set; }
    }
}
