/*
 * Holds a promotion's name and description without labels. It is a separate type from the Contact
 * PromotionDto, which has the same shape.
 */
using Talneren.Common.CQRS;

namespace Talneren.Loyalty.PersonalArea.Application.Queries.Purchase
{
    public class PromotionDto
    {
        public string Name { get; set; }

        public string Description { get; set; }
    }
}
