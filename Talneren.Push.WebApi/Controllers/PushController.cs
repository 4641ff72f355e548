/*
 * Serves GET push/list: the offset, limit and phone query parameters go into a PushInfoQuery, and
 * the dispatcher's result is returned as the API result.
 */
using System.ComponentModel;
using Microsoft.AspNetCore.Mvc;
using Talneren.Common.CQRS;
using Talneren.Common.WebApi;
using Talneren.Push.Application.Queries.Push;

namespace Talneren.Push.WebApi.Controllers
{
    [Route("push/")]
    [Produces("application/json")]
    [ValidateModelState]
    public class PushController : ControllerBase
    {
        private readonly IQueryDispatcher _queryDispatcher;

        public PushController(IQueryDispatcher queryDispatcher)
        {
            _queryDispatcher = queryDispatcher;
        }

        /// <summary>
        /// Получение информации о Push
        /// </summary>
        [ProducesResponseType(typeof(ApiResult<PushInfoDto[]>), 200)]
        [ProducesResponseType(typeof(ApiResult), 400)]
        [Description("Получение информации о Push")]
        [HttpGet("list")]
        public ApiResult<PushInfoDto[]> List(
            [FromQuery, Description("Какое количество объектов в списке необходимо пропустить")] int offset = 0,
            [FromQuery, Description("Количество объектов на одной странице")] int limit = 10,
            [FromQuery, Description("Номер телефона")] string phone = "")
        {
            // Values pass through unchecked: without parameters the query gets offset 0, limit 10
            // and an empty phone, and negative numbers reach it as given. The dispatcher's return
            // type comes from PushInfoQuery's IQuery<TResult>, which must be
            // ApiResult<PushInfoDto[]> or convert to it.
            return _queryDispatcher.Ask(new PushInfoQuery { Limit = limit, Offset = offset, Phone = phone });
        }
    }
}
