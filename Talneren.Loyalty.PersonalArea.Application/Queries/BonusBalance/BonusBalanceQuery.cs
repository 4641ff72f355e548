/*
 * Carries the contact and cut-off date for a bonus balance query, answered with
 * BonusBalanceResultDto.
 */
using System;
using Talneren.Common.CQRS;

namespace Talneren.Loyalty.PersonalArea.Application.Queries.BonusBalance
{
    public class BonusBalanceQuery : IQuery<BonusBalanceResultDto>
    {
        public DateTime Date { get; set; }

        public Guid ContactId { get; set; }
    }
}
