/*
 * A token's transfers and sales, tagged with the platform they were read from.
 */
using System;

namespace WelbeRex.Core.Infrastructure.Domain.Tokens
{
    public class TokenTransferModel
    {
        public string TokenId { get; set; }
        public string FromAddress { get; set; }
        public string ToAddress { get; set; }
        public DateTime TransferredOn { get; set; }
        public int PlatformId { get; set; }
    }

    public class TokenSaleModel
    {
        public string TokenId { get; set; }
        public decimal Price { get; set; }
        public DateTime SoldOn { get; set; }
        public int PlatformId { get; set; }
    }
}
