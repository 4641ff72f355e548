/*
 * Empty request asking the handler to issue a new card with a fresh number.
 */
using Talneren.Common.CQRS;

namespace Talneren.Loyalty.PersonalArea.Application.Commands.Card.Generate
{
    public class GenerateCardCommand: ICommand<NewCardDto>
    {
    }
}
