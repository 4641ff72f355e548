/*
 * Exposes one authenticated JSON POST endpoint, catalog/calculate, that passes the request body as
 * a query to the injected dispatcher. It wraps the outcome in an ApiResult envelope: on success
 * the calculated value plus any warnings, otherwise only the error code.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Swashbuckle.AspNetCore.Annotations;
using Talneren.Common.CQRS;
using Talneren.Common.WebApi;
using Talneren.Loyalty.Processing.Application.Queries.Catalog.Calculate;

namespace Talneren.Loyalty.Processing.WebApi.Controllers
{
    [Route("catalog/")]
    [Produces("application/json")]
    [Consumes("application/json")]
    [ValidateModelState]
    [Authorize]
    public class CatalogController : ControllerBase
    {
        private readonly IQueryDispatcher _queryDispatcher;

        public CatalogController(IQueryDispatcher queryDispatcher)
        {
            _queryDispatcher = queryDispatcher;
        }

        [ProducesResponseType(typeof(ApiResult<CatalogCalculateResultDto>), 200)]
        [ProducesResponseType(typeof(ApiResult), 400)]
        [ProducesResponseType(typeof(ApiResult), 401)]
        [SwaggerOperation(
            Summary = "Расчет цен в каталоге и на карточке товара",
            Description = "Получение доступных акций по каждой переданной позиции продукта.")]
        [HttpPost("calculate")]
        public ApiResult<CatalogCalculateResultDto> Calculate([FromBody]CatalogCalculateQuery query)
        {
            // The dispatcher resolves the handler for CatalogCalculateQuery and returns a result
            // object rather than throwing for business failures, so success is checked explicitly.
            var result = _queryDispatcher.Ask(query);

            if (result.IsSuccess)
            {
                return ApiResult.Ok(result.Value, result.Warnings);
            }

            // On failure the value and any warnings are dropped and only result.ErrorCode reaches
            // the caller.
            return ApiResult.Fail<CatalogCalculateResultDto>(result.ErrorCode);
        }
    }
}
