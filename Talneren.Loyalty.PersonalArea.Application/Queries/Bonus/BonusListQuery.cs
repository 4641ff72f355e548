/*
 * Builds one contact's bonus history by merging charges and expenses into a single list ordered by
 * date. The handler resolves the brand by code, then the contact from any of the identifiers in
 * the query, and returns a failed result naming whichever lookup came up empty. Each side is read
 * without tracking and projected into BonusDto, and Source and Date are filled in memory
 * afterwards from whether a purchase is linked. Charges and expenses share the same row shape,
 * told apart by Operation.
 */
using System;
using System.Linq;
using Talneren.Common.CQRS;
using Talneren.Loyalty.PersonalArea.Application.SharedDto;
using Microsoft.EntityFrameworkCore;
using Talneren.Loyalty.PersonalArea.Domain;
using System.Collections.Generic;
using Swashbuckle.AspNetCore.Annotations;
using Talneren.Loyalty.PersonalArea.Application.Queries.Purchase;

namespace Talneren.Loyalty.PersonalArea.Application.Queries.Bonus
{
    /// <summary>
    /// Date is the key the merged list is sorted by; StartDate and FinishDate are set only for
    /// charges.
    /// </summary>
    [SwaggerSchema("Бонусные баллы")]
    public class BonusDto
    {
        [SwaggerSchema("Происхождение (В результате покупки, Ручное)")]
        public SourceType Source { get; set; }
        [SwaggerSchema("Тип бонусных баллов")]
        public string Type { get; set; }
        [SwaggerSchema("Операция (Начисление, Списание)")]
        public BonusOperation Operation { get; set; }
        [SwaggerSchema("Количество бонусных баллов")]
        public double Amount { get; set; }
        [SwaggerSchema("Дата начисления/списания")]
        public DateTime Date { get; set; }
        [SwaggerSchema("Дата начала действия бонусных баллов")]
        public DateTime? StartDate { get; set; }
        [SwaggerSchema("Дата окончания действия бонусных баллов")]
        public DateTime? FinishDate { get; set; }
        [SwaggerSchema("Покупка")]
        public BonusPurchaseDto Purchase { get; set; }
    }
    
    /// <summary>
    /// The identifier fields are handed together to the contact lookup; BrandCode is needed for the
    /// brand lookup that comes first.
    /// </summary>
    public class BonusListQuery : IQuery<Result<BonusDto[]>>
    {
        public string Id { get; set; }
        public Guid LoyaltyId { get; set; }
        public string CardNumber { get; set; }
        public string Phone { get; set; }
        public string Email { get; set; }
        public string BrandCode { get; set; }
        public Dictionary<string, string> Ids { get; set; }
    }

    public class BonusListQueryHandler : IQueryHandler<BonusListQuery, Result<BonusDto[]>>
    {
        private readonly IStorage _storage;
        private readonly IBrandStorage _brandStorage;
        private readonly IContactStorage _contactStorage;

        public BonusListQueryHandler(IStorage storage, IBrandStorage brandStorage, IContactStorage contactStorage)
        {
            _storage = storage;
            _brandStorage = brandStorage;
            _contactStorage = contactStorage;
        }

        /// <summary>
        /// Stops with "brand_not_found" or "contact_not_found" before any bonus rows are read; an
        /// empty history is still a success with an empty array.
        /// </summary>
        public Result<BonusDto[]> Ask(BonusListQuery query)
        {
            var brand = _brandStorage.GetByCodeAsNoTracking(query.BrandCode);
            if (brand == null)
            {
                return Result<BonusDto[]>.Fail("brand_not_found");
            }

            var contactId = _contactStorage.FindContactId(query.LoyaltyId, query.Id, query.CardNumber, query.Phone, query.Email, brand, query.Ids);
            if (contactId == Guid.Empty)
            {
                return Result<BonusDto[]>.Fail("contact_not_found");
            }

            var charges = GetCharges(contactId);
            var expenses = GetExpenses(contactId);

            var list = new List<BonusDto>(charges.Count+expenses.Count);
            list.AddRange(charges);
            list.AddRange(expenses);

            // Sorts oldest first. List.Sort is not stable, so rows with equal dates may come back
            // in any order.
            list.Sort(DateComparison);
            return Result<BonusDto[]>.Success(list.ToArray());
        }

        /// <summary>
        /// Gives the same result as x.Date.CompareTo(y.Date): for example, 1 March against 5 March
        /// returns -1.
        /// </summary>
        private static int DateComparison(BonusDto x, BonusDto y)
        {
            if (x.Date > y.Date)
            {
                return 1;
            }

            if (x.Date < y.Date)
            {
                return -1;
            }

            return 0;
        }

        /// <summary>
        /// An expense keeps its own Date even when it is linked to a purchase, unlike a charge.
        /// </summary>
        private List<BonusDto> GetExpenses(Guid contactId)
        {
            var expenses = _storage
                .BonusExpense
                .Include(p => p.Purchase).ThenInclude(p => p.Shop)
                .Include(p => p.Type)
                .AsNoTracking()
                .Where(c => c.Contact.Id == contactId)
                .Select(e => new BonusDto
                {
                    Amount = e.Amount,
                    Type = e.Type.Code,
                    Operation = BonusOperation.Expense,
                    Date = e.Date,
                    Purchase = e.Purchase != null
                        ? new BonusPurchaseDto()
                        {
                            Id = e.Purchase.ExternalId,
                            Number = e.Purchase.Number,
                            Date = e.Purchase.Date,
                            Shop = new ShopDto()
                            {
                                Code = e.Purchase.Shop.Code,
                                Name = e.Purchase.Shop.Name
                            }
                        }
                        : null,
                })
                .ToList();
            foreach (var expense in expenses)
            {
                // Source is set after ToList, from whether the projected purchase is null.
                expense.Source = expense.Purchase != null ? SourceType.Purchase : SourceType.Manual;
            }

            return expenses;
        }
        
        /// <summary>
        /// The projection leaves Date at its default, and the loop below fills it in for each
        /// charge.
        /// </summary>
        private List<BonusDto> GetCharges(Guid contactId)
        {
            var bonusDtos = _storage
                .BonusCharge
                .Include(p => p.Purchase).ThenInclude(p => p.Shop)
                .Include(p => p.Type)
                .AsNoTracking()
                .Where(c => c.Contact.Id == contactId)
                .Select(c => new BonusDto
                {
                    Amount = c.Amount,
                    Type = c.Type.Code,
                    StartDate = c.StartDate,
                    FinishDate = c.FinishDate,
                    Operation = BonusOperation.Charge,
                    Purchase = c.Purchase != null
                        ? new BonusPurchaseDto()
                        {
                            Id = c.Purchase.ExternalId,
                            Number = c.Purchase.Number,
                            Date = c.Purchase.Date,
                            Shop = new ShopDto()
                            {
                                Code = c.Purchase.Shop.Code,
                                Name = c.Purchase.Shop.Name
                            }
                        } : null
                })
                .ToList();
            foreach (var charge in bonusDtos)
            {
                if (charge.Purchase == null)
                {
                    charge.Source = SourceType.Manual;
                    // A manual charge with no StartDate keeps DateTime.MinValue as its Date, so it
                    // sorts ahead of every dated row.
                    if (charge.StartDate != null)
                    {
                        charge.Date = charge.StartDate.Value;
                    }
                }
                else
                {
                    charge.Source = SourceType.Purchase;
                    // A charge linked to a purchase is dated by the purchase, not by its
                    // StartDate: a charge starting 10 May for a purchase on 2 May sorts at 2 May.
                    charge.Date = charge.Purchase.Date;
                }
            }

            return bonusDtos;
        }
    }
}
