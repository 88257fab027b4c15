/*
 * One token transfer to or from a wallet on a platform.
 */
using System;

namespace WelbeRex.Core.Infrastructure.Domain.V3.Blockchains
{
    public class BlockchainWalletTransferModel
    {
        public string ProductPath { get; set; }
        public string TokenId { get; set; }
        public string FromAddress { get; set; }
        public string ToAddress { get; set; }
        public DateTime TransferredOn { get; set; }
    }
}
