/*
 * Rows of the airdrop procedures: one allocation, and the snapshot totals of a date range.
 */
using System;

namespace WelbeRex.Core.Infrastructure.Domain.Airdrop
{
    public class AllocationModel
    {
        public string Address { get; set; }
        public string Platform { get; set; }
        public decimal Allocation { get; set; }
    }

    public class SnapshotModel
    {
        public DateTime StartDate { get; set; }
        public DateTime EndDate { get; set; }
        public int AddressCount { get; set; }
        public decimal TotalAllocation { get; set; }
    }
}
