/*
 * Query for the card whose Number matches, answered with a CardDto.
 */
using Talneren.Common.CQRS;

namespace Talneren.Loyalty.Processing.Application.Queries.Card
{
    public class CardByNumberQuery : IQuery<CardDto>
    {
        public string Number { get; set; }
    }
}
