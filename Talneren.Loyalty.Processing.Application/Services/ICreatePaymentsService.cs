/*
 * Converts an array of payment DTOs into domain Payment objects and returns them, or a failure, in
 * a Result.
 */
using Talneren.Common;
using Talneren.Loyalty.Processing.Domain;
using Talneren.Loyalty.Processing.Application.SharedDto;
using System.Collections.Generic;

namespace Talneren.Loyalty.Processing.Application.Services
{
    public interface ICreatePaymentsService
    {
        Result<List<Payment>> CreatePayments(PaymentDto[] paymentDtos);
    }
}
