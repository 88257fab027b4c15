/*
 * Transaction summaries: a count and a volume, and for each period model the key it is grouped by.
 */
using System;

namespace WelbeRex.Core.Infrastructure.Domain.Blockchains
{
    public class TransactionSummaryModel
    {
        public int TransactionCount { get; set; }
        public decimal Volume { get; set; }
    }

    public class BlockchainDailyTransactionSummaryModel : TransactionSummaryModel
    {
        public DateTime Date { get; set; }
    }

    public class BlockchainWeeklyTransactionSummaryModel : TransactionSummaryModel
    {
        public DateTime WeekStart { get; set; }
    }

    public class BlockchainMonthlyTransactionSummaryModel : TransactionSummaryModel
    {
        public DateTime Month { get; set; }
    }

    public class BlockchainBucketTransactionSummaryModel : TransactionSummaryModel
    {
        public DateTime BucketStart { get; set; }
    }

    public class GlobalYearlyTransactionSummaryModel : TransactionSummaryModel
    {
        public int Year { get; set; }
    }

    public class GlobalIntervalSummary : TransactionSummaryModel
    {
        public int Interval { get; set; }
    }
}
