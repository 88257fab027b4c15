/*
 * Token transfers by collection and time, by collection and token, and by wallet.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using WelbeRex.Core.Infrastructure.Domain.Collections;
using WelbeRex.Core.Infrastructure.Domain.Tokens;
using WelbeRex.Core.Infrastructure.Domain.V3.Blockchains;

namespace WelbeRex.Core.Infrastructure.BusinessLogic.Contracts.IRepositories.V3
{
    public interface ILogTransfersRepositoryV3
    {
        Task<List<TokenTransferModel>> GetTokenTransfersByCollectionByTime(CollectionWithAddressModel collectionConfiguration, int limit, int offset, DateTime startAt, DateTime endAt);
        Task<List<TokenTransferModel>> GetTokenTransfersByCollectionAndToken(CollectionWithAddressModel collectionConfiguration, string tokenId, string address);
        Task<List<BlockchainWalletTransferModel>> GetTransfersByBlockchainIdAndWalletAddress(string platform, string ownerAddress, string connectionString);
    }
}
