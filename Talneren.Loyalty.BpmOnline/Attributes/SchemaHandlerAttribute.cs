/*
 * A class-only attribute that records a model Type, alongside empty model classes in a second
 * namespace that give the attribute types to name.
 */
using System;

namespace Talneren.Loyalty.BpmOnline.Attributes
{
    [AttributeUsage(AttributeTargets.Class)]
    public class SchemaHandlerAttribute : Attribute
    {
        public SchemaHandlerAttribute(Type modelType)
        {
            ModelType = modelType;
        }

        public Type ModelType { get; }
    }
}

namespace Talneren.Loyalty.BpmOnline.Models
{
    public class PromoCodeModel { }

    public class PromoCodePoolModel { }

    public class PromotionGroupModel { }

    public class PromoterModel { }

    public class PromotionModel { }

    public class PurchaseModel { }
}
