/*
 * Owner analytics rows: an owner's totals, its token count over time, and top tokens.
 */
using System;

namespace WelbeRex.Core.Infrastructure.Domain.V3.Owners
{
    public class OwnerCSVModel
    {
        public string Address { get; set; }
        public int TokenCount { get; set; }
        public decimal Volume { get; set; }
    }

    public class OwnerCSVOvertimeModel
    {
        public DateTime Date { get; set; }
        public int TokenCount { get; set; }
    }

    public class OwnerTopTokensCSVModel
    {
        public string TokenId { get; set; }
        public string Name { get; set; }
        public decimal Price { get; set; }
    }
}
