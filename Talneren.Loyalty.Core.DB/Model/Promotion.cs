using System;
using System.Collections.Generic;
using Talneren.Loyalty.Core.DB.Benefits;
using Talneren.Loyalty.Core.DB.Enums;
using Talneren.Loyalty.Core.DB.Interfaces;

#pragma warning disable 8618

namespace Talneren.Loyalty.Core.DB.Model
{
    /// <summary>
    /// Бонусная акция
    /// Актуальная версия бонусной акции, применяющейся в расчётах
    /// </summary>
    public class Promotion : BaseEntity, IPromoNode
    {
        /// <summary>
        /// Neither the constructor nor Launch assigns Group. Both set only GroupId.
        /// </summary>
        public PromoGroup Group { get; protected set; }

        public Guid GroupId { get; set; }

        /// <summary>
        /// Название
        /// </summary>
        public string Name { get; protected set; }

        /// <summary>
        /// Комментарий
        /// </summary>
        public string Description { get; protected set; }

        /// <summary>
        /// Статус бонусной акции.
        /// Если true - действует
        /// Если false - не действует
        /// </summary>
        public bool IsActive { get; set; }

        /// <summary>
        /// Период действия бонусной акции
        /// </summary>
        public PromoValidityPeriod ValidityPeriod { get; protected set; }

        /// <summary>
        /// Приоритет выполнения
        /// </summary>
        public int Priority { get; set; }

        /// <summary>
        /// Магазины, в которых действует бонусная акция
        /// </summary>
        public IList<ShopInPromotion> Shops { get; protected set; }

        /// <summary>
        /// Сегменты магазинов, в которых действует бонусная акция
        /// </summary>
        public IList<ShopSegmentInPromotion> ShopSegments { get; protected set; }

        /// <summary>
        /// Сегменты контактов, которые могут участвовать в бонусной акции
        /// </summary>
        public IList<ContactSegmentInPromotion> ContactSegments { get; protected set; }

        /// <summary>
        /// Правила начисления бонусов от покупки
        /// </summary>
        public IList<PurchaseBenefit> Benefits { get; set; }


        /// <summary>
        /// Какие промокоды будут активировать бонусную акцию.
        /// Если пусто, то будет работать без ввода промокода.
        /// </summary>
        public IList<PromoCodePoolInPromotion> PromoCodePools { get; protected set; }

        /// <summary>
        /// Формы предоставления скидки
        /// При оплате определенным способом взимается процент от итоговой суммы в зависимости от скидки.
        /// </summary>
        public IList<PaymentForm> PaymentForms { get; protected set; }

        /// <summary>
        /// Способы предоставления скидки
        /// При определенном способе получения товара вычитается разница в цене
        /// </summary>
        public IList<DeliveryMethod> DeliveryMethods { get; protected set; }


        /// <summary>
        /// Every new promotion starts active. The lists are stored by reference, not copied.
        /// </summary>
        public Promotion(Guid id, Guid groupId, string name, string description,
            PromoValidityPeriod validityPeriod,
            IList<ContactSegmentInPromotion> contactSegments, IList<ShopInPromotion> shops,
            IList<ShopSegmentInPromotion> shopSegments, int priority,
            IList<PurchaseBenefit> benefits, IList<PromoCodePoolInPromotion> promoCodePools,
            IList<PaymentForm> paymentForms, IList<DeliveryMethod> deliveryMethods)
        {
            Id = id;
            GroupId = groupId;
            Name = name;
            Description = description;
            ValidityPeriod = validityPeriod;

            ContactSegments = contactSegments;
            Shops = shops;
            ShopSegments = shopSegments;
            Priority = priority;
            Benefits = benefits;
            PromoCodePools = promoCodePools;
            IsActive = true;
            PaymentForms = paymentForms;
            DeliveryMethods = deliveryMethods;
        }

        /// <summary>
        /// Replaces every setting except Id and sets IsActive to true, even if it was false before.
        /// </summary>
        public void Launch(Guid groupId, string name, string description, PromoValidityPeriod validityPeriod,
            IList<ContactSegmentInPromotion> contactSegments, IList<ShopInPromotion> shops,
            IList<ShopSegmentInPromotion> shopSegments,
            int priority, IList<PurchaseBenefit> purchaseBenefits, IList<PromoCodePoolInPromotion> promoCodePools,
            IList<PaymentForm> paymentForms, IList<DeliveryMethod> deliveryMethods)
        {
            Name = name;
            GroupId = groupId;
            Description = description;
            ValidityPeriod = validityPeriod;
            Priority = priority;
            ContactSegments = contactSegments;
            Shops = shops;
            ShopSegments = shopSegments;
            Benefits = purchaseBenefits;
            PromoCodePools = promoCodePools;
            IsActive = true;
            PaymentForms = paymentForms;
            DeliveryMethods = deliveryMethods;
        }

        protected Promotion()
        {
        }
    }
}
