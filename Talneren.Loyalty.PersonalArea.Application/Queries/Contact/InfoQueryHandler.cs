/*
 * Answers a contact-info query for one brand. It first resolves the brand, then narrows the
 * contacts by exactly one identifier picked in a fixed priority order, and projects the first
 * match into a DTO. Once the contact id is known, it adds bonus balances, at most one card and the
 * contact's usable promo codes. Ask drives the flow, and the private helpers each run their own
 * no-tracking queries against the shared storage. Brand, card and contact lookup failures come
 * back as Fail results carrying a code string.
 */
using Microsoft.EntityFrameworkCore;
using Talneren.Common.CQRS;
using Talneren.Loyalty.PersonalArea.Application.Services.BonusBalance;
using Talneren.Loyalty.PersonalArea.Application.SharedDto;
using Talneren.Loyalty.PersonalArea.Domain;
using Talneren.Loyalty.PersonalArea.Domain.Service;
using Talneren.Loyalty.PersonalArea.Domain.Subscriptions;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Talneren.Loyalty.PersonalArea.Application.Queries.Contact
{
    public class InfoQueryHandler : IQueryHandler<InfoQuery, Result<InfoDto>>
    {
        private readonly IStorage _storage;
        private readonly IBrandStorage _brandStorage;
        private readonly IBonusBalanceService _bonusBalanceService;

        public InfoQueryHandler(IStorage storage, IBrandStorage brandStorage, IBonusBalanceService bonusBalanceService)
        {
            _storage = storage;
            _brandStorage = brandStorage;
            _bonusBalanceService = bonusBalanceService;
        }

        public Result<InfoDto> Ask(InfoQuery query)
        {
            string email = EmailConverter.ConvertEmail(query.Email);

            // The brand must exist for every query, even in branches that never filter by it. Only
            // the phone and email branches compare against brand.Id.
            Brand brand = _brandStorage.GetByCodeAsNoTracking(query.BrandCode);
            if (brand == null)
            {
                return Result<InfoDto>.Fail("brand_not_found");
            }

            IQueryable<Domain.Contact> contacts = _storage.Contact.AsNoTracking();
            // Identifiers are tried in this order: external id pairs, loyalty id, external id
            // string, card number, phone, then email. The first one present decides the filter and
            // the rest are ignored.
            if (query.Ids != null && query.Ids.Count > 0)
            {
                // Only the first entry of Ids is used, matched on both name and value. Any further
                // entries do not narrow the result.
                var (name, value) = query.Ids.First();
                contacts = contacts.Where(c => c.ExternalIds.Any(e => e.Name == name && e.Value == value));
            }
            else if (query.LoyaltyId != Guid.Empty)
            {
                contacts = contacts.Where(c => c.Id == query.LoyaltyId);
            }
            else if (!string.IsNullOrEmpty(query.Id))
            {
                contacts = contacts.Where(c => c.ExternalId == query.Id);
            }
            else if (!string.IsNullOrEmpty(query.CardNumber))
            {
                // The card is loaded on its own with its owner, so a blocked card, a card without
                // an owner and an unknown number each get a distinct failure code. The owner's id
                // then filters the contacts.
                Domain.Card card = _storage.Card.AsNoTracking().Include(c => c.Contact).FirstOrDefault(c => c.Number == query.CardNumber);
                if (card != null)
                {
                    // A blocked card rejects the whole query, even though its contact may exist.
                    if (card.State == Domain.CardState.Blocked)
                    {
                        return Result<InfoDto>.Fail("card_blocked");
                    }
                    if (card.Contact == null)
                    {
                        return Result<InfoDto>.Fail("contact_not_found");
                    }
                    contacts = contacts.Where(c => c.Id == card.Contact.Id);
                }
                else
                {
                    return Result<InfoDto>.Fail("card_not_found");
                }
            }
            else if (!string.IsNullOrEmpty(query.Phone))
            {
                // An empty result from the phone conversion ends the query as not found. Without
                // this check the filter would search for contacts with an empty phone.
                string phone = PhoneConverter.ConvertToUniversalFormat(query.Phone);
                if (phone == string.Empty)
                {
                    return Result<InfoDto>.Fail("contact_not_found");
                }
                // Phone and email matches are scoped to the requested brand, so a contact with the
                // same phone under another brand is not returned.
                contacts = contacts.Where(c => c.Phone == phone && c.Brand.Id == brand.Id);
            }
            else if (!string.IsNullOrEmpty(email))
            {
                contacts = contacts.Where(c => c.Email == email && c.Brand.Id == brand.Id);
            }
            else
            {
                // Reached only when none of the six identifiers is present, including when the
                // converted email is empty.
                return Result<InfoDto>.Fail("id_or_phone_required");
            }

            // The projection runs as one database query. FirstOrDefault keeps a single contact
            // even when the filter matches several, and a null result means nothing matched.
            ContactDto contactDto = contacts.Select(c => new ContactDto
            {
                LoyaltyId = c.Id,
                Id = c.ExternalId,
                FirstName = c.Name.FirstName,
                Surname = c.Name.Surname,
                MiddleName = c.Name.MiddleName,
                Email = c.Email,
                Phone = c.Phone,
                Birthday = c.Birthday,
                Country = c.Address.Country,
                City = c.Address.City,
                Address = c.Address.Address,
                Gender = (SharedDto.Gender?)c.Gender,
                Brand = new BrandDto
                {
                    Code = c.Brand.Code
                },
                Subscriptions = c.Subscriptions.Select(s => new SubscriptionDto
                {
                    Channel = s.Channel,
                    Status = s.Status,
                    Type = s.Type.Code,
                    Category = s.Category,
                    Source = s.Source,
                    Reason = s.Reason.Code
                }).ToList(),
                RegistrationDate = c.RegistrationDate,
                CustomFields = c.CustomFields,
                PhoneConfirmed = c.PhoneConfirmed,
                Ids = new Dictionary<string, string>(c.ExternalIds.Select(x => new KeyValuePair<string, string>(x.Name, x.Value)))
            }).FirstOrDefault();

            if (contactDto == null)
            {
                return Result<InfoDto>.Fail("contact_not_found");
            }

            // Balances are computed as of the current UTC time. The "main" entry feeds the flat
            // BonusBalance and TotalBonusBalance fields, and the full dictionary is returned as
            // well.
            Dictionary<string, BonusBalanceDto> bonusInfo = _bonusBalanceService.GetBalance(DateTime.UtcNow, contactDto.LoyaltyId);
            BonusBalanceDto mainBonusInfo = bonusInfo["main"];

            return Result<InfoDto>.Success(new InfoDto
            {
                Contact = contactDto,
                BonusInfo = bonusInfo,
                BonusBalance = mainBonusInfo.Balance,
                TotalBonusBalance = mainBonusInfo.TotalBalance,
                Cards = GetCards(contactDto.LoyaltyId),
                PromoCodes = GetPromoCodes(contactDto.LoyaltyId)
            });
        }

        /// <summary>
        /// Returns zero or one card. A non-blocked main card is preferred; otherwise any
        /// non-blocked card is used; otherwise the array is empty. Blocked cards are never shown.
        /// </summary>
        private CardDto[] GetCards(Guid contactId)
        {
            CardDto firstCard = GetFirstNonBlockedMainCard(contactId);
            if (firstCard != null)
            {
                return new[] { firstCard };
            }

            firstCard = GetFirstNonBlockedCard(contactId);
            if (firstCard != null)
            {
                return new[] { firstCard };
            }

            return new CardDto[0];
        }

        /// <summary>
        /// Returns null when the contact has no main card outside the Blocked state, which makes
        /// GetCards fall back to the next query.
        /// </summary>
        private CardDto GetFirstNonBlockedMainCard(Guid contactId)
        {
            return _storage.Card
                .AsNoTracking()
                .Where(c => c.Contact.Id == contactId && c.IsMain && c.State != Domain.CardState.Blocked)
                .Select(c => new CardDto
                {
                    Number = c.Number,
                    State = (SharedDto.CardState)c.State,
                    IsMain = c.IsMain
                }).FirstOrDefault();
        }

        /// <summary>
        /// Runs only when no non-blocked main card exists, so any card it returns is non-main.
        /// </summary>
        private CardDto GetFirstNonBlockedCard(Guid contactId)
        {
            return _storage.Card
                .AsNoTracking()
                .Where(c => c.Contact.Id == contactId && c.State != Domain.CardState.Blocked)
                .Select(c => new CardDto
                {
                    Number = c.Number,
                    State = (SharedDto.CardState)c.State,
                    IsMain = c.IsMain
                }).FirstOrDefault();
        }

        private PromocodeDto[] GetPromoCodes(Guid contactId)
        {
            // Keeps codes owned by the contact that are either unused or from a pool allowing
            // reuse. For example, a used code from a single-use pool is dropped, while a used code
            // from a reusable pool stays.
            List<PromoCode> promoCodes = _storage.PromoCode
                .Include(p => p.Pool)
                .Where(p => p.Contact.Id == contactId && (p.Pool.CanUseManyTimes || !p.IsUsed))
                .AsNoTracking()
                .ToList();

            // Collecting the distinct pool ids lets all related promotions load in one query
            // instead of one per code.
            IEnumerable<Guid> poolIds = promoCodes.Select(c => c.Pool.Id).Distinct();

            List<Promotion> promos = _storage.Promotion.Include(p => p.PromoCodePools)
                .Where(promo => promo.PromoCodePools
                    .Any(pcp => poolIds.Contains(pcp.PoolId)))
                .AsNoTracking().ToList();

            // Start and finish dates are exposed only when the pool limits validity; otherwise
            // both are null. A code whose pool is linked to no promotion is left out of the
            // result.
            return promoCodes.Select(p => new PromocodeDto
            {
                Code = p.Code,
                StartDate = p.Pool.IsLimitValidity ? p.StartDate : null,
                FinishDate = p.Pool.IsLimitValidity ? p.FinishDate : null,
                Promotions = promos
                    .Where(promo => promo.PromoCodePools.Any(pcp => pcp.PoolId == p.Pool.Id))
                    .Select(promo => new PromotionDto { Name = promo.Name, Description = promo.Description })
                    .ToArray(),
                Pool = new PromocodePoolDto
                {
                    Name = p.Pool.Name
                }
            }).Where(p => p.Promotions.Length > 0).ToArray();
        }
    }
}
