/*
 * Offers two POST endpoints that send commands through the injected command dispatcher. One issues
 * a new anonymous card and returns the dispatcher's result unchanged. The other assigns an
 * anonymous card to a contact after checking that the contact carries identifiers, and reduces the
 * outcome to a bare success or a failure with the handler's error code.
 */
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Talneren.Common.CQRS;
using Talneren.Common.WebApi;
using Talneren.Loyalty.PersonalArea.Application.Commands.Card.Generate;
using Talneren.Loyalty.PersonalArea.Application.Commands.Card.Assign;
using Talneren.Loyalty.PersonalArea.Application.Services;
using Talneren.Loyalty.PersonalArea.Application.SharedDto;
using Swashbuckle.AspNetCore.Annotations;

namespace Talneren.Loyalty.PersonalArea.WebApi.Controllers
{
    [Route("card/")]
    [Produces("application/json")]
    [ValidateModelState]
    public class CardController : ControllerBase
    {
        private readonly ICommandDispatcher _commandDispatcher;

        public CardController(ICommandDispatcher commandDispatcher)
        {
            _commandDispatcher = commandDispatcher;
        }

        [ProducesResponseType(typeof(ApiResult<NewCardDto>), StatusCodes.Status200OK)]

        [SwaggerOperation(
            Summary = "Генерация новой анонимной карты (EAN-13)"
        )]

        [HttpPost("generate")]
        public ApiResult<NewCardDto> Generate()
        {
            var command = new GenerateCardCommand();
            // There is no input and no pre-check, so success and failure alike are whatever the
            // command handler returns.
            return _commandDispatcher.Execute(command);
        }

        [ProducesResponseType(typeof(ApiResult), StatusCodes.Status200OK)]
        [ProducesResponseType(typeof(ApiResult), StatusCodes.Status400BadRequest)]

        [SwaggerOperation(
            Summary = "Выдача анонимной карты контакту"
        )]

        [HttpPost("assign")]
        public ApiResult AssignContact([FromBody]AssignCardCommand command)
        {
            // This is checked before dispatch, so an assignment without contact identifiers fails
            // with id_or_phone_required and never reaches the handler.
            if (!IdentityContactService.IdentifiersIsFilled(command.Contact))
            {
                return ApiResult.Fail("id_or_phone_required");
            }
            
            var result = _commandDispatcher.Execute(command);
            
            if (result.IsSuccess)
            {
                return ApiResult.Ok();
            }
            
            return ApiResult.Fail(result.ErrorCode);
        }
    }
}
