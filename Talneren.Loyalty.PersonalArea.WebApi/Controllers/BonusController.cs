/*
 * Serves a contact's history of bonus point accruals and spending over GET. At least one contact
 * identifier is required; otherwise all query parameters are copied into a BonusListQuery and sent
 * through the injected query dispatcher. A failed dispatch becomes an ApiResult failure carrying
 * the handler's error code.
 */
using System;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Talneren.Common.CQRS;
using Talneren.Common.WebApi;
using Talneren.Loyalty.PersonalArea.Application.Queries.Bonus;
using Talneren.Loyalty.PersonalArea.Application.Queries.Contact;
using Swashbuckle.AspNetCore.Annotations;

namespace Talneren.Loyalty.PersonalArea.WebApi.Controllers
{
    [Route("bonus/")]
    [Produces("application/json")]
    [ValidateModelState]
    public class BonusController : ControllerBase
    {
        /// <summary>
        /// This is the only collaborator, and every request goes through its Ask method.
        /// </summary>
        private readonly IQueryDispatcher _queryDispatcher;

        public BonusController(IQueryDispatcher queryDispatcher)
        {
            _queryDispatcher = queryDispatcher;
        }

        [ProducesResponseType(typeof(ApiResult<BonusDto[]>), StatusCodes.Status200OK)]
        [ProducesResponseType(typeof(ApiResult), StatusCodes.Status400BadRequest)]

        [SwaggerOperation(
            Summary = "Список начислений и трат бонусных баллов",
            Description = "Получение информации о начислениях и тратах бонусных баллов"
        )]

        [HttpGet("list")]
        public ApiResult<BonusDto[]> List(
            [FromQuery,
             GuidValidation,
             SwaggerParameter("Идентификатор контакта в системе Loyalty")] 
            Guid loyaltyId,
            
            [FromQuery,
             SwaggerParameter("Идентификатор контакта")] 
            string id,
            
            [FromQuery,
             SwaggerParameter("Номер карты")] 
            string cardNumber,
            
            [FromQuery,
             SwaggerParameter("Мобильный телефон")] 
            string phone, 
            
            [FromQuery,
             SwaggerParameter("Email")] 
            string email,
            
            [FromQuery,
             SwaggerParameter("Код бренда")] 
            string brandCode)
        {
            // A missing loyaltyId binds as Guid.Empty, so it counts as absent here. brandCode is
            // not an identifier, so a request with only brandCode=X still fails with
            // id_or_phone_required.
            if (string.IsNullOrEmpty(id) 
                && loyaltyId == Guid.Empty 
                && string.IsNullOrEmpty(cardNumber)
                && string.IsNullOrEmpty(phone)
                && string.IsNullOrEmpty(email))
            {
                // The request is rejected before dispatch, so the query handler never sees one
                // without any identifier.
                return ApiResult.Fail<BonusDto[]>("id_or_phone_required");
            }

            var query = new BonusListQuery()
            {
                Id = id,
                LoyaltyId = loyaltyId,
                CardNumber = cardNumber,
                Phone = phone,
                Email = email,
                BrandCode = brandCode
            };
            
            // Ask is called synchronously. On success the value becomes the response body;
            // otherwise only the error code reaches the client.
            var result = _queryDispatcher.Ask(query);
            if (result.IsSuccess)
            {
                return result.Value;
            }
            
            return ApiResult<BonusDto[]>.Fail(result.ErrorCode);
        }
    }
}
