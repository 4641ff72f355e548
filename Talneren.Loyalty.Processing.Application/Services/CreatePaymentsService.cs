/*
 * Converts the payment DTOs of a request into Payment entities. The bonus type code of each bonus
 * payment is resolved through the bonus type storage, and other payment types carry no bonus type.
 * An empty array yields an empty list.
 */
using System.Collections.Generic;
using Talneren.Common;
using Talneren.Loyalty.Processing.Application.SharedDto;
using Talneren.Loyalty.Processing.Domain;

namespace Talneren.Loyalty.Processing.Application.Services
{
    public class CreatePaymentsService: ICreatePaymentsService
    {
        private readonly IStorage _storage;
        private readonly IBonusTypeStorage _bonusTypeStorage;

        public CreatePaymentsService(IStorage storage, IBonusTypeStorage bonusTypeStorage)
        {
            _storage = storage;
            _bonusTypeStorage = bonusTypeStorage;
        }

        public Result<List<Payment>> CreatePayments(PaymentDto[] paymentDtos)
        {
            var list = new List<Payment>();
            foreach (var p in paymentDtos)
            {
                if (p.Type == PaymentType.Bonus)
                {
                    var bonusType = _bonusTypeStorage.GetByCode(p.BonusType);
                    if (bonusType == null)
                    {
                        // One unknown code fails the whole call, and the payments already built
                        // for earlier items are dropped with the list.
                        return Result.Fail<List<Payment>>("bonus_type_not_found");
                    }
                    // The looked-up bonus type is attached to the storage so the new payment
                    // refers to it as an existing entity.
                    _storage.BonusType.Attach(bonusType);
                    list.Add(new Payment(bonusType, p.Amount));
                }
                else
                {
                    list.Add(new Payment(p.Type, p.Amount, null));
                }
            }

            return list;
        }
    }
}
