/*
 * Input for the bonus balance query: the contact and the cut-off date.
 */
using System;
using Talneren.Common.CQRS;

namespace Talneren.Loyalty.Processing.Application.Queries.BonusBalance
{
    public class BonusBalanceQuery : IQuery<double>
    {
        public DateTime Date { get; set; }
        public Guid ContactId { get; set; }
    }
}
