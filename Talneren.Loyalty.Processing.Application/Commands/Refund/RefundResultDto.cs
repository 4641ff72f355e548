/*
 * Declares an empty result type for refunds; it carries no data.
 */
namespace Talneren.Loyalty.Processing.Application.Commands.Refund
{
    public class RefundResultDto
    {
    }
}
