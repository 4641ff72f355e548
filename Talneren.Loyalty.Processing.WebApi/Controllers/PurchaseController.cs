/*
 * Exposes the loyalty purchase operations as JSON POST endpoints under "purchase/". Calculate goes
 * to the query dispatcher as a query, while confirm, refund, create, update and complete go to the
 * command dispatcher as commands. The controller keeps no state beyond the two dispatchers, so it
 * enforces no order between these calls. Every action unwraps the dispatcher's Result the same
 * way. On success it returns an ok ApiResult with the warnings, plus a value for the three typed
 * actions. On failure it returns a failed ApiResult with only the error code.
 */
using System.Net;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Talneren.Common.CQRS;
using Talneren.Common.WebApi;
using Talneren.Loyalty.Processing.Application.Commands.Complete;
using Talneren.Loyalty.Processing.Application.Commands.Confirm;
using Talneren.Loyalty.Processing.Application.Commands.Create;
using Talneren.Loyalty.Processing.Application.Commands.Refund;
using Talneren.Loyalty.Processing.Application.Commands.Update;
using Talneren.Loyalty.Processing.Application.Queries.Calculate;
using Swashbuckle.AspNetCore.Annotations;

namespace Talneren.Loyalty.Processing.WebApi.Controllers
{
    /// <summary>
    /// Action templates are appended to this prefix, so calculate is served at purchase/calculate.
    /// The Authorize attribute at class level covers every action, so a request must pass
    /// authorization before any dispatcher is called.
    /// </summary>
    [Route("purchase/")]
    [Produces("application/json")]
    [Consumes("application/json")]
    [ValidateModelState]
    [Authorize]
    public class PurchaseController : ControllerBase
    {
        /// <summary>
        /// Only Calculate reads this field; every other action sends its request through
        /// _commandDispatcher.
        /// </summary>
        private readonly IQueryDispatcher _queryDispatcher;
        private readonly ICommandDispatcher _commandDispatcher;

        /// <summary>
        /// Both dispatchers come from dependency injection and are stored as given, with no null
        /// checks.
        /// </summary>
        public PurchaseController(IQueryDispatcher queryDispatcher, ICommandDispatcher commandDispatcher)
        {
            _queryDispatcher = queryDispatcher;
            _commandDispatcher = commandDispatcher;
        }

        /// <summary>
        /// Расчёт покупки
        /// </summary>
        /// <remarks>
        /// Получение данных клиента, бонусного баланса,расчет скидок, получение списка акций, 
        /// условиям которых удовлетворяет данная покупка. 
        /// </remarks>
        [HttpPost("calculate")]
        [SwaggerOperation(Summary = "Рассчитать покупку", Description = "Получение данных клиента, бонусного баланса, расчет скидок, получение списка акций, условиям которых удовлетворяет данная покупка.")]
        [ProducesResponseType(typeof(ApiResult<CalculateResultDto>), (int)(HttpStatusCode.OK))]
        [ProducesResponseType(typeof(ApiResult), (int)(HttpStatusCode.BadRequest))]
        [ProducesResponseType(typeof(ApiResult), (int)(HttpStatusCode.Unauthorized))]
        public ApiResult<CalculateResultDto> Calculate([FromBody] CalculateQuery query)
        {
            // The result type is given explicitly, so the dispatcher hands back
            // Result<CalculateResultDto>, whose Value becomes the response payload.
            var result = _queryDispatcher.Ask<Talneren.Common.Result<CalculateResultDto>>(query);

            if (result.IsSuccess)
            {
                // Warnings are forwarded together with the value. On the failure path below they
                // are not forwarded.
                return ApiResult.Ok(result.Value, result.Warnings);
            }

            // Only ErrorCode survives a failure; the failed result's Value and Warnings are
            // dropped from the response.
            return ApiResult.Fail<CalculateResultDto>(result.ErrorCode);
        }

        /// <summary>
        /// Подтвердить покупку
        /// </summary>
        /// <remarks>
        /// Передача данных о покупке в систему лояльности, начисление и оплата бонусами.
        /// </remarks>
        [HttpPost("confirm")]
        [SwaggerOperation(Summary = "Подтвердить покупку", Description = "Передача данных о покупке в систему лояльности, начисление и оплата бонусами.")]
        [ProducesResponseType(typeof(ApiResult<ConfirmResultDto>), (int)(HttpStatusCode.OK))]
        [ProducesResponseType(typeof(ApiResult), (int)(HttpStatusCode.BadRequest))]
        [ProducesResponseType(typeof(ApiResult), (int)(HttpStatusCode.Unauthorized))]
        public ApiResult<ConfirmResultDto> Confirm([FromBody] ConfirmCommand command)
        {
            // Confirm is a command, yet it still asks for a typed Result<ConfirmResultDto>, so its
            // success response carries a payload, unlike refund, create and update.
            var result = _commandDispatcher.Execute<Talneren.Common.Result<ConfirmResultDto>>(command);

            if (result.IsSuccess)
            {
                return ApiResult.Ok(result.Value, result.Warnings);
            }

            return ApiResult.Fail<ConfirmResultDto>(result.ErrorCode);
        }

        /// <summary>
        /// Вернуть покупку.
        /// </summary>
        /// <remarks>
        /// Возврат всей покупки или её части и пересчёт начисленных баллов. 
        /// </remarks>
        [HttpPost("refund")]
        [SwaggerOperation(Summary = "Вернуть покупку", Description = "Возврат всей покупки или её части и пересчёт начисленных баллов.")]
        [ProducesResponseType(typeof(ApiResult), (int)(HttpStatusCode.OK))]
        [ProducesResponseType(typeof(ApiResult), (int)(HttpStatusCode.BadRequest))]
        [ProducesResponseType(typeof(ApiResult), (int)(HttpStatusCode.Unauthorized))]
        public ApiResult Refund([FromBody] RefundCommand command)
        {
            // Refund asks for the untyped Result, so a successful refund returns warnings but no
            // data.
            var result = _commandDispatcher.Execute<Talneren.Common.Result>(command);

            if (result.IsSuccess)
            {
                // The ok response here is built from the warnings alone, since the untyped Result
                // has no Value to return.
                return ApiResult.Ok(result.Warnings);
            }

            // The non-generic Fail matches the untyped ApiResult this action returns.
            return ApiResult.Fail(result.ErrorCode);
        }


        /// <summary>
        /// Создать покупку
        /// </summary>
        /// <remarks>
        /// Создание покупки в системе
        /// </remarks>
        [HttpPost("create")]
        [SwaggerOperation(Summary = "Создать покупку", Description = "Создание покупки в системе")]
        [ProducesResponseType(typeof(ApiResult), (int)(HttpStatusCode.OK))]
        [ProducesResponseType(typeof(ApiResult), (int)(HttpStatusCode.BadRequest))]
        [ProducesResponseType(typeof(ApiResult), (int)(HttpStatusCode.Unauthorized))]
        public ApiResult Create([FromBody] CreateCommand command)
        {
            // Create uses the same dispatch and mapping as Refund; it differs only in the command
            // type it sends.
            var result = _commandDispatcher.Execute<Talneren.Common.Result>(command);

            if (result.IsSuccess)
            {
                return ApiResult.Ok(result.Warnings);
            }

            return ApiResult.Fail(result.ErrorCode);
        }

        /// <summary>
        /// Обновить покупку
        /// </summary>
        /// <remarks>
        /// Обновление покупки
        /// </remarks>
        [HttpPost("update")]
        [SwaggerOperation(Summary = "Обновить покупку", Description = "Обновление покупки")]
        [ProducesResponseType(typeof(ApiResult), (int)(HttpStatusCode.OK))]
        [ProducesResponseType(typeof(ApiResult), (int)(HttpStatusCode.BadRequest))]
        [ProducesResponseType(typeof(ApiResult), (int)(HttpStatusCode.Unauthorized))]
        public ApiResult Update([FromBody] UpdateCommand command)
        {
            // Update follows the same pattern as Create. Like every action here it is bound to
            // POST.
            var result = _commandDispatcher.Execute<Talneren.Common.Result>(command);

            if (result.IsSuccess)
            {
                return ApiResult.Ok(result.Warnings);
            }

            return ApiResult.Fail(result.ErrorCode);
        }

        /// <summary>
        /// Завершить покупку
        /// </summary>
        /// <remarks>
        /// Завершение покупки, начисление бонусных баллов.
        /// </remarks>
        [HttpPost("complete")]
        [SwaggerOperation(Summary = "Завершить покупку", Description = "Завершение покупки, начисление бонусных баллов.")]
        [ProducesResponseType(typeof(ApiResult<CompleteResultDto>), (int)(HttpStatusCode.OK))]
        [ProducesResponseType(typeof(ApiResult), (int)(HttpStatusCode.BadRequest))]
        [ProducesResponseType(typeof(ApiResult), (int)(HttpStatusCode.Unauthorized))]
        public ApiResult<CompleteResultDto> Complete([FromBody] CompleteCommand command)
        {
            // Complete is the third action with a typed payload. It asks for
            // Result<CompleteResultDto> so the payload can be returned on success.
            var result = _commandDispatcher.Execute<Talneren.Common.Result<CompleteResultDto>>(command);

            if (result.IsSuccess)
            {
                return ApiResult.Ok(result.Value, result.Warnings);
            }

            // The failure is built through ApiResult<CompleteResultDto>.Fail rather than the
            // ApiResult.Fail<T> form used by Calculate and Confirm. Both forms receive only the
            // error code.
            return ApiResult<CompleteResultDto>.Fail(result.ErrorCode);
        }
    }
}
