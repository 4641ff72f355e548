/*
 * Serves a GET endpoint at sms/list that turns the offset, limit and phone query-string values
 * into an SMS info list query and returns whatever the injected query dispatcher answers. With no
 * query string, the query asks for offset 0, limit 10 and an empty phone.
 */
using Microsoft.AspNetCore.Mvc;
using Talneren.Common.CQRS;
using Talneren.Common.WebApi;
using System.ComponentModel;
using Talneren.Sms.Application.Queries.Sms;

namespace Talneren.Sms.WebApi.Controllers
{
    [Route("sms/")]
    [Produces("application/json")]
    [ValidateModelState]
    public class SmsController : ControllerBase
    {
        private readonly IQueryDispatcher _queryDispatcher;

        public SmsController(IQueryDispatcher queryDispatcher)
        {
            _queryDispatcher = queryDispatcher;
        }

        /// <summary>
        /// Получение информации о SMS
        /// </summary>
        [ProducesResponseType(typeof(ApiResult<SmsInfoDto[]>), 200)]
        [ProducesResponseType(typeof(ApiResult), 400)]
        [Description("Получение информации о SMS")]
        [HttpGet("list")]
        public ApiResult<SmsInfoDto[]> List(
            [FromQuery, Description("Какое количество объектов в списке необходимо пропустить")] int offset = 0,
            [FromQuery, Description("Количество объектов на одной странице")] int limit = 10,
            [FromQuery, Description("Номер телефона")] string phone = "")
        {
            // The three query-string values are copied unchanged into the query, so any range
            // checking or phone filtering is left to the query's handler.
            var query = new SmsInfoListQuery
            {
                Limit = limit,
                Offset = offset,
                Phone = phone
            };
            // The dispatcher picks the handler for this query type, and its result is sent back as
            // the response body.
            return _queryDispatcher.Ask(query);
        }
    }
}
