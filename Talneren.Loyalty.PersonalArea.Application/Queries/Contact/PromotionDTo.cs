/*
 * Holds a promotion's name and description with labels. Code that imports both this namespace and
 * the Purchase one must qualify PromotionDto.
 */
using System.ComponentModel;
using Talneren.Common.CQRS;

namespace Talneren.Loyalty.PersonalArea.Application.Queries.Contact
{
    public class PromotionDto
    {
        [Description("Название")]
        public string Name { get; set; }

        [Description("Описание")]
        public string Description { get; set; }
    }
}
