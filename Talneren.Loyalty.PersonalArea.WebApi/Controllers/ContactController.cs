/*
 * Exposes the contact operations under "contact/": creating and editing a contact, looking one up
 * by GET or POST, sending and checking a confirmation code, subscribing and unsubscribing, and
 * tracking actions. Each action first runs a cheap check that some identifier is present and, if
 * not, returns a failed ApiResult with an error code without dispatching anything. Otherwise the
 * bound command goes to the command dispatcher, or the lookup query to the query dispatcher, and
 * the returned Result is mapped onto an ApiResult. The memory cache is used only by Track, to
 * answer repeats of an already successful RequestId without running the command again.
 */
using System;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Caching.Memory;
using Swashbuckle.AspNetCore.Annotations;
using Talneren.Loyalty.PersonalArea.Application.Commands.Contact.Create;
using Talneren.Loyalty.PersonalArea.Application.Commands.Contact.Edit;
using Talneren.Loyalty.PersonalArea.Application.Commands.Contact.SendCode;
using Talneren.Loyalty.PersonalArea.Application.Commands.Contact.CheckCode;
using Talneren.Loyalty.PersonalArea.Application.Commands.Contact.Subscribe;
using Talneren.Loyalty.PersonalArea.Application.Commands.Contact.Unsubscribe;
using Talneren.Loyalty.PersonalArea.Application.Queries.Contact;
using Talneren.Loyalty.PersonalArea.Application.Services;
using Talneren.Loyalty.PersonalArea.Application.SharedDto;
using Talneren.Loyalty.PersonalArea.Application.Commands.Contact.Track;
using Talneren.Common.CQRS;
using Talneren.Common.WebApi;

namespace Talneren.Loyalty.PersonalArea.WebApi.Controllers
{
    /// <summary>
    /// Работа с контактом
    /// </summary>
    [Route("contact/")]
    [Produces("application/json")]
    [ValidateModelState]
    public class ContactController : ControllerBase
    {
        /// <summary>
        /// Serves only the two Info overloads; every other action goes through the command
        /// dispatcher.
        /// </summary>
        private readonly IQueryDispatcher _queryDispatcher;
        private readonly ICommandDispatcher _commandDispatcher;
        /// <summary>
        /// Used only by Track, keyed by the request's RequestId string; entries outlive a single
        /// request for as long as the injected instance lives.
        /// </summary>
        private readonly IMemoryCache _memoryCache;

        public ContactController(
            IQueryDispatcher queryDispatcher,
            ICommandDispatcher commandDispatcher,
            IMemoryCache memoryCache
        )
        {
            _queryDispatcher = queryDispatcher;
            _commandDispatcher = commandDispatcher;
            _memoryCache = memoryCache;
        }

        /// <summary>
        /// Создание контакта
        /// </summary>
        /// <param name="command">Параметры создания контакта</param>
        [ProducesResponseType(typeof(ApiResult<ContactIdsDto>), StatusCodes.Status200OK)]
        [ProducesResponseType(typeof(ApiResult), StatusCodes.Status400BadRequest)]
        [SwaggerOperation(Summary = "Создание контакта")]
        [HttpPost("create")]
        public ApiResult<ContactIdsDto> Create(
            [FromBody] CreateCommand command)
        {
            if (string.IsNullOrEmpty(command.Contact.Phone) && string.IsNullOrEmpty(command.Contact.Email))
                return ApiResult.Fail<ContactIdsDto>("phone_or_email_required");
            
            // On success the DTO is returned directly and converted to a successful ApiResult; on
            // failure the value is still passed along with the error code, so the client may
            // receive ids alongside the failure.
            var response = _commandDispatcher.Execute<Result<ContactIdsDto>>(command);
            return response.IsSuccess 
                ? response.Value 
                : ApiResult.Fail<ContactIdsDto>(response.ErrorCode, response.Value);
        }
        
        /// <summary>
        /// Изменение контакта
        /// </summary>
        /// <param name="command">Параметры для изменения контакта</param>
        [ProducesResponseType(typeof(ApiResult), StatusCodes.Status200OK)]
        [ProducesResponseType(typeof(ApiResult), StatusCodes.Status400BadRequest)]
        [SwaggerOperation(Summary = "Изменение контакта")]
        [HttpPost("edit")]
        public ApiResult Edit(
            [FromBody] EditCommand command)
        {
            // The rule for which identifiers suffice lives in IdentityContactService; the same
            // check and error code also guard SendCode, CheckCode, Subscribe, Unsubscribe and
            // Track.
            if (!IdentityContactService.IdentifiersIsFilled(command.Contact))
                return ApiResult.Fail("id_or_phone_required");
            
            // The command yields a Result without a value, so success maps to an empty Ok and
            // failure passes only the error code through.
            var response = _commandDispatcher.Execute<Result>(command);
            return response.IsSuccess 
                ? ApiResult.Ok() 
                : ApiResult.Fail(response.ErrorCode);
        }

        /// <summary>
        /// Получение информации о контакте
        /// </summary>
        /// <param name="id">Идентификатор контакта в нашей системе</param>
        /// <param name="loyaltyId">Идентификатор контакта в системе Loyalty</param>
        /// <param name="phone">Мобильный телефон</param>
        /// <param name="email">Email</param>
        /// <param name="brandCode">Код бренда (при работе с CDP. Если не заполнено, то данные по бренду не заполняются)</param>
        /// <param name="cardNumber">Номер карты (если в бренде разрешён вход по номеру карты)</param>
        [ProducesResponseType(typeof(ApiResult<InfoDto>), StatusCodes.Status200OK)]
        [ProducesResponseType(typeof(ApiResult), StatusCodes.Status400BadRequest)]
        [SwaggerOperation(Summary = "Получение информации о контакте")]
        [HttpGet("info")]
        public ApiResult<InfoDto> Info(
            [FromQuery] [SwaggerParameter("Идентификатор контакта")] string id,
            [FromQuery] [GuidValidation] [SwaggerParameter("Идентификатор контакта в системе Loyalty")] Guid loyaltyId,
            [FromQuery] [SwaggerParameter("Мобильный телефон")] string phone, 
            [FromQuery] [SwaggerParameter("Email")] string email,
            [FromQuery] [SwaggerParameter("Код бренда")] string brandCode, 
            [FromQuery] [SwaggerParameter("Номер карты")] string cardNumber)
        {
            // Any one of id, loyaltyId, cardNumber, phone or email is enough; brandCode alone does
            // not count. A missing loyaltyId binds to Guid.Empty, which is why it is compared to
            // that value rather than to null. Email or card number alone passes even though the
            // error code names only id and phone.
            if (string.IsNullOrEmpty(id) && loyaltyId == Guid.Empty && string.IsNullOrEmpty(cardNumber) &&
                string.IsNullOrEmpty(phone) && string.IsNullOrEmpty(email))
            {
                return ApiResult.Fail<InfoDto>("id_or_phone_required");
            }

            // Ids is not set here, so the GET form can only look up by the single identifiers;
            // batch lookup by Ids is available only through the POST overload.
            var query = new InfoQuery
            {
                Id = id,
                LoyaltyId = loyaltyId,
                Phone = phone,
                Email = email,
                BrandCode = brandCode,
                CardNumber = cardNumber
            };
            // Unlike Create, a failed lookup returns only the error code and no partial value.
            var response = _queryDispatcher.Ask<Result<InfoDto>>(query);

            return response.IsSuccess 
                ? response.Value 
                : ApiResult<InfoDto>.Fail(response.ErrorCode);
        }

        /// <summary>
        /// Получение информации о контакте
        /// </summary>
        /// <param name="query">Параметры запроса о контакте</param>
        [ProducesResponseType(typeof(ApiResult<InfoDto>), StatusCodes.Status200OK)]
        [ProducesResponseType(typeof(ApiResult), StatusCodes.Status400BadRequest)]
        [SwaggerOperation(Summary = "Получение информации о контакте")]
        [HttpPost("info")]
        public ApiResult<InfoDto> Info(
           [FromBody] InfoQuery query)
        {
            // The same single-identifier rule as the GET form, with one extra way to pass: a
            // non-empty Ids list. For example, all single fields empty with Ids holding one entry
            // is dispatched, while Ids null or empty with nothing else filled fails.
            if(string.IsNullOrEmpty(query.Id) && query.LoyaltyId == Guid.Empty && string.IsNullOrEmpty(query.CardNumber) &&
                string.IsNullOrEmpty(query.Phone) && string.IsNullOrEmpty(query.Email))
            {
                if(query.Ids == null || query.Ids.Count == 0)
                {
                    return ApiResult.Fail<InfoDto>("id_or_phone_required");
                }
            }

            // The bound query is dispatched unchanged, so BrandCode and Ids reach the handler
            // exactly as the client sent them.
            var response = _queryDispatcher.Ask<Result<InfoDto>>(query);

            return response.IsSuccess 
                ? response.Value 
                : ApiResult<InfoDto>.Fail(response.ErrorCode);
        }
        
        /// <summary>
        /// Отправка кода подтверждения
        /// </summary>
        /// <param name="command">Параметры для отправки кода подтверждения</param>
        [ProducesResponseType(typeof(ApiResult), StatusCodes.Status200OK)]
        [ProducesResponseType(typeof(ApiResult), StatusCodes.Status400BadRequest)]
        [SwaggerOperation(Summary = "Отправка кода подтверждения")]
        [HttpPost("sendCode")]
        public ApiResult SendCode(
            [FromBody] SendCodeCommand command)
        {
            // Only the identifiers are checked here; whatever else the command carries is left for
            // its handler to validate.
            if (!IdentityContactService.IdentifiersIsFilled(command.Contact))
                return ApiResult.Fail("id_or_phone_required");
            
            var response = _commandDispatcher.Execute<Result>(command);
            return response.IsSuccess 
                ? ApiResult.Ok() 
                : ApiResult.Fail(response.ErrorCode);
        }
        
        /// <summary>
        /// Проверка кода подтверждения
        /// </summary>
        /// <param name="command">Параметры для проверки кода подтверждения</param>
        [ProducesResponseType(typeof(ApiResult), StatusCodes.Status200OK)]
        [ProducesResponseType(typeof(ApiResult), StatusCodes.Status400BadRequest)]
        [SwaggerOperation(Summary = "Проверка кода подтверждения")]
        [HttpPost("checkCode")]
        public ApiResult CheckCode(
            [FromBody] CheckCodeCommand command)
        {
            // A wrong or expired code is reported by the handler through the failed Result's error
            // code, not by this guard.
            if (!IdentityContactService.IdentifiersIsFilled(command.Contact))
                return ApiResult.Fail("id_or_phone_required");
            
            var response = _commandDispatcher.Execute<Result>(command);
            return response.IsSuccess 
                ? ApiResult.Ok() 
                : ApiResult.Fail(response.ErrorCode);
        }
        
        
        /// <summary>
        /// Подписка на рассылку
        /// </summary>
        /// <param name="command">Параметры для подписки</param>
        [ProducesResponseType(typeof(ApiResult), StatusCodes.Status200OK)]
        [ProducesResponseType(typeof(ApiResult), StatusCodes.Status400BadRequest)]
        [SwaggerOperation(Summary = "Подписка на рассылку")]
        [HttpPost("subscribe")]
        public ApiResult Subscribe(
            [FromBody] SubscribeCommand command)
        {
            // Subscribe and Unsubscribe share the same guard and mapping; the handlers alone
            // decide what the subscription change means.
            if (!IdentityContactService.IdentifiersIsFilled(command.Contact))
                return ApiResult.Fail("id_or_phone_required");
            
            var response = _commandDispatcher.Execute<Result>(command);
            return response.IsSuccess 
                ? ApiResult.Ok() 
                : ApiResult.Fail(response.ErrorCode);
        }        
        
        /// <summary>
        /// Отписка от рассылки
        /// </summary>
        /// <param name="command">Параметры для подписки</param>
        [ProducesResponseType(typeof(ApiResult), StatusCodes.Status200OK)]
        [ProducesResponseType(typeof(ApiResult), StatusCodes.Status400BadRequest)]
        [SwaggerOperation(Summary = "Отписка от рассылки")]
        [HttpPost("unsubscribe")]
        public ApiResult Unsubscribe(
            [FromBody] UnsubscribeCommand command)
        {
            if (!IdentityContactService.IdentifiersIsFilled(command.Contact))
                return ApiResult.Fail("id_or_phone_required");
            
            var response = _commandDispatcher.Execute<Result>(command);
            return response.IsSuccess 
                ? ApiResult.Ok() 
                : ApiResult.Fail(response.ErrorCode);
        }
        
        /// <summary>
        /// Отслеживание действий контакта
        /// </summary>
        /// <param name="command">Параметры для отслеживания</param>
        [ProducesResponseType(typeof(ApiResult), StatusCodes.Status200OK)]
        [ProducesResponseType(typeof(ApiResult), StatusCodes.Status400BadRequest)]
        [SwaggerOperation(Summary = "Отслеживание действий контакта")]
        [HttpPost("track")]
        public ApiResult Track(
            [FromBody] TrackCommand command)
        {
            // The duplicate check runs before the identifier check, so a repeat of a RequestId
            // already stored returns Ok even if the repeated request now lacks identifiers.
            // Requests without a RequestId skip the cache entirely and are always dispatched.
            if (!string.IsNullOrEmpty(command.RequestId))
            {
                // Only the presence of the key matters; the stored value is discarded.
                if (_memoryCache.TryGetValue(command.RequestId, out _))
                    return ApiResult.Ok();
            }
            
            if (!IdentityContactService.IdentifiersIsFilled(command.Contact))
                return ApiResult.Fail("id_or_phone_required");
            
            var response = _commandDispatcher.Execute<Result>(command);
            // The RequestId is stored only after a successful dispatch, so a failed request can be
            // retried with the same RequestId and will run again.
            if (response.IsSuccess && !string.IsNullOrEmpty(command.RequestId))
                _memoryCache.Set(command.RequestId, true,
                    TimeSpan.FromMinutes(30));
            // A cached repeat and a fresh success both produce the same empty Ok, so the client
            // cannot tell whether the command actually ran this time.
            return response.IsSuccess 
                ? ApiResult.Ok() 
                : ApiResult.Fail(response.ErrorCode);
        }
    }
}
