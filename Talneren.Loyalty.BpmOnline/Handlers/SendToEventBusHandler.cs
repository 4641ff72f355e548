/*
 * Routes entity insert, update and delete notifications to per-schema handlers, most of which
 * record integration events. The constructor stores the shared services and then calls
 * InitHandlers, which fills three dictionaries keyed by entity schema name. Each public method
 * looks up the incoming entity's SchemaName in the matching dictionary and forwards the entity to
 * the handler found. Insert and update are also gated by the entity storage's NeedProcess check,
 * while delete is not. A schema absent from a dictionary is ignored for that operation:
 * SmrPromotion, for example, has update and delete handlers but no insert handler.
 */
using System.Collections.Concurrent;
using System.Collections.Generic;
using Terrasoft.Core.Entities;
using Talneren.Common.Events;
using Talneren.Loyalty.Achievements;
using Talneren.Loyalty.BpmOnline.Handlers.BlackList;
using Talneren.Loyalty.BpmOnline.Handlers.BonusMovement;
using Talneren.Loyalty.BpmOnline.Handlers.BonusType;
using Talneren.Loyalty.BpmOnline.Handlers.Brand;
using Talneren.Loyalty.BpmOnline.Handlers.Card;
using Talneren.Loyalty.BpmOnline.Handlers.Cashdesk;
using Talneren.Loyalty.BpmOnline.Handlers.Contact;
using Talneren.Loyalty.BpmOnline.Handlers.PromoCode;
using Talneren.Loyalty.BpmOnline.Handlers.PromoCodePool;
using Talneren.Loyalty.BpmOnline.Handlers.PromoGroup;
using Talneren.Loyalty.BpmOnline.Handlers.Product;
using Talneren.Loyalty.BpmOnline.Handlers.ProductPrice;
using Talneren.Loyalty.BpmOnline.Handlers.Promoter;
using Talneren.Loyalty.BpmOnline.Handlers.Promotion;
using Talneren.Loyalty.BpmOnline.Handlers.ReferralProgram;
using Talneren.Loyalty.BpmOnline.Handlers.Purchase;
using Talneren.Loyalty.BpmOnline.Handlers.Shop;
using Talneren.Loyalty.BpmOnline.Handlers.Subscription;
using Talneren.Loyalty.BpmOnline.Handlers.SubscriptionType;
using Talneren.Loyalty.BpmOnline.Handlers.UnsubscribeReason;
using Talneren.Loyalty.BpmOnline.Services.BonusBalance;
using Talneren.Loyalty.BpmOnline.Services.CustomFieldService;
using Talneren.Loyalty.BpmOnline.Services.EntityStorage;
using Talneren.Loyalty.BpmOnline.Services.PromotionGroup;
using Talneren.Loyalty.BpmOnline.Services.SendPriceListService;
using Talneren.Loyalty.BpmOnline.Services.Subscription;
using Talneren.Loyalty.BpmOnline.Handlers.SiteEventType;

namespace Talneren.Loyalty.BpmOnline.Handlers
{
    /// <summary>
    /// One instance serves all three operations; handler objects are built once in the constructor
    /// and reused for every entity.
    /// </summary>
    public class SendToEventBusHandler : IOnInsertedHandler, IOnUpdatedHandler, IOnDeletedHandler
    {
        private readonly IEventLog _eventLog;
        private readonly ISubscriptionStorage _subscriptionStorage;
        private readonly IPromotionGroupStorage _promotionGroupStorage;
        private readonly ICustomFieldService _customFieldService;
        private readonly IContactBonusBalanceUpdateService _contactBonusBalanceUpdateService;
        private readonly AchievementProgressChecker _achievementProgress;
        private readonly IEntityStorage _entityStorage;
        private readonly ISendPriceListService _sendPriceListService;
        /// <summary>
        /// Keys are schema names compared with the default ordinal, case-sensitive string comparer.
        /// The maps are filled only by InitHandlers and are read-only afterwards.
        /// </summary>
        private readonly IDictionary<string, IOnInsertedHandler> _insertHandlers = new ConcurrentDictionary<string, IOnInsertedHandler>();
        private readonly IDictionary<string, IOnUpdatedHandler> _updateHandlers = new ConcurrentDictionary<string, IOnUpdatedHandler>();
        private readonly IDictionary<string, IOnDeletedHandler> _deleteHandlers = new ConcurrentDictionary<string, IOnDeletedHandler>();

        public SendToEventBusHandler(IEventLog eventBus, ISubscriptionStorage subscriptionStorage, IPromotionGroupStorage promotionGroupStorage,
            ICustomFieldService customFieldService, IContactBonusBalanceUpdateService contactBonusBalanceUpdateService, AchievementProgressChecker achievementProgress, 
            IEntityStorage entityStorage, ISendPriceListService sendPriceListService)
        {
            _eventLog = eventBus;
            _subscriptionStorage = subscriptionStorage;
            _promotionGroupStorage = promotionGroupStorage;
            _customFieldService = customFieldService;
            _contactBonusBalanceUpdateService = contactBonusBalanceUpdateService;
            _achievementProgress = achievementProgress;
            _entityStorage = entityStorage;
            _sendPriceListService = sendPriceListService;

            // Must run after every field above is assigned, because the handlers receive these
            // services when they are built; calling it earlier would hand them nulls.
            InitHandlers();
        }

        /// <summary>
        /// Dictionary Add throws on a duplicate key, so registering the same schema name twice for
        /// one operation makes the constructor fail.
        /// </summary>
        private void InitHandlers()
        {
            _insertHandlers.Add("Product", new OnInsertedProductHandler(_eventLog));
            _insertHandlers.Add("SmrShop", new OnInsertedShopHandler(_eventLog));
            _insertHandlers.Add("SmrCashdesk", new OnInsertedCashdeskHandler(_eventLog));
            _insertHandlers.Add("SmrCard", new OnInsertedCardHandler(_eventLog));
            _insertHandlers.Add("Contact", new OnInsertedContactHandler(_eventLog, _customFieldService));
            // A single subscription handler instance is shared by both subscription schema names,
            // so both routes go through the same object and storage.
            var smrSubscriptionOnInsertedHandler = new OnInsertedSubscriptionHandler(_eventLog, _subscriptionStorage);
            _insertHandlers.Add("BulkEmailSubscription", smrSubscriptionOnInsertedHandler);
            _insertHandlers.Add("SmrSubscription", smrSubscriptionOnInsertedHandler);

            // Bonus movement inserts also get the balance update service and the achievement
            // checker, beyond the event log the other handlers use.
            _insertHandlers.Add("SmrBonusMovement", new OnInsertedBonusMovementHandler(_eventLog, _contactBonusBalanceUpdateService, _achievementProgress));
            _insertHandlers.Add("SmrPromocode", new OnInsertedPromoCodeHandler(_eventLog));
            _insertHandlers.Add("SmrPromocodePool", new OnInsertedPromoCodePoolHandler(_eventLog));
            _insertHandlers.Add("SmrPromoter", new OnInsertedPromoterHandler(_eventLog));
            _insertHandlers.Add("SmrBlackListItem", new OnInsertedBlackListItemHandler(_eventLog));
            _insertHandlers.Add("SmrBrand", new OnInsertedBrandHandler(_eventLog));
            _insertHandlers.Add("SmrBonusType", new OnInsertedBonusTypeHandler(_eventLog));
            _insertHandlers.Add("BulkEmailType", new OnInsertedSubscriptionTypeHandler(_eventLog));
            _insertHandlers.Add("SmrUnsubscribeReason", new OnInsertedUnsubscribeReasonHandler(_eventLog));
            _insertHandlers.Add("SiteEventType", new OnInsertedEventTypeHandler(_eventLog));
            _insertHandlers.Add("SmrPromotionGroup", new OnInsertedPromoGroupHandler(_eventLog, _promotionGroupStorage));
            _insertHandlers.Add("SmrReferralProgram", new OnInsertedReferralProgramHandler(_eventLog));
            // PromotionFrom and PromotionTo each get their own referral promotion handler instance
            // rather than a shared one.
            _insertHandlers.Add("PromotionFrom", new OnInsertedReferralPromotionHandler(_eventLog));
            _insertHandlers.Add("PromotionTo", new OnInsertedReferralPromotionHandler(_eventLog));

            _updateHandlers.Add("Product", new OnUpdatedProductHandler(_eventLog));
            _updateHandlers.Add("SmrShop", new OnUpdatedShopHandler(_eventLog));
            _updateHandlers.Add("SmrCashdesk", new OnUpdatedCashdeskHandler(_eventLog));
            _updateHandlers.Add("SmrCard", new OnUpdatedCardHandler(_eventLog));
            _updateHandlers.Add("Contact", new OnUpdatedContactHandler(_eventLog, _customFieldService));
            var smrSubscriptionOnUpdatedHandler = new OnUpdatedSubscriptionHandler(_eventLog, _subscriptionStorage);
            _updateHandlers.Add("BulkEmailSubscription", smrSubscriptionOnUpdatedHandler);
            _updateHandlers.Add("SmrSubscription", smrSubscriptionOnUpdatedHandler);
            _updateHandlers.Add("SmrPromocode", new OnUpdatedPromoCodeHandler(_eventLog));
            _updateHandlers.Add("SmrPromocodePool", new OnUpdatedPromoCodePoolHandler(_eventLog));
            _updateHandlers.Add("SmrPromoter", new OnUpdatedPromoterHandler(_eventLog));
            _updateHandlers.Add("SmrBlackListItem", new OnUpdatedBlackListItemHandler(_eventLog));
            _updateHandlers.Add("SmrBrand", new OnUpdatedBrandHandler(_eventLog));
            _updateHandlers.Add("SmrBonusType", new OnUpdatedBonusTypeHandler(_eventLog));
            _updateHandlers.Add("BulkEmailType", new OnUpdatedSubscriptionTypeHandler(_eventLog));
            _updateHandlers.Add("SmrUnsubscribeReason", new OnUpdatedUnsubscribeReasonHandler(_eventLog));
            _updateHandlers.Add("SiteEventType", new OnUpdatedEventTypeHandler(_eventLog));
            _updateHandlers.Add("SmrPromotion", new OnUpdatedPromotionHandler(_eventLog));
            _updateHandlers.Add("SmrPromotionGroup", new OnUpdatedPromoGroupHandler(_eventLog, _promotionGroupStorage));
            _updateHandlers.Add("SmrReferralProgram", new OnUpdatedReferralProgramHandler(_eventLog));
            _updateHandlers.Add("PromotionFrom", new OnUpdatedReferralPromotionHandler(_eventLog));
            _updateHandlers.Add("PromotionTo", new OnUpdatedReferralPromotionHandler(_eventLog));

            _deleteHandlers.Add("SmrBlackListItem", new OnDeletedBlackListItemHandler(_eventLog));
            // The product price delete handler is built on the price list service instead of the
            // event log.
            _deleteHandlers.Add("ProductPrice", new OnDeletedProductPriceHandler(_sendPriceListService));
            _deleteHandlers.Add("Contact", new OnDeletedContactHandler(_eventLog));
            _deleteHandlers.Add("SmrPurchase", new OnDeletedPurchaseHandler(_eventLog));
            _deleteHandlers.Add("SmrBonusMovement", new OnDeletedBonusMovementHandler(_eventLog));
            _deleteHandlers.Add("SmrBrand", new OnDeletedBrandHandler(_eventLog));
            _deleteHandlers.Add("SmrBonusType", new OnDeletedBonusTypeHandler(_eventLog));
            _deleteHandlers.Add("SmrShop", new OnDeletedShopHandler(_eventLog));
            _deleteHandlers.Add("SmrCard", new OnDeletedCardHandler(_eventLog));
            _deleteHandlers.Add("SmrPromotionGroup", new OnDeletedPromoGroupHandler(_eventLog));
            _deleteHandlers.Add("SmrPromotion", new OnDeletedPromotionHandler(_eventLog));
            _deleteHandlers.Add("SmrReferralProgram", new OnDeletedReferralProgramHandler(_eventLog));
        }

        /// <summary>
        /// Because &amp;&amp; short-circuits, NeedProcess is consulted only for schemas that have a
        /// registered insert handler; when it returns false the entity is skipped.
        /// </summary>
        public void OnInserted(Entity entity)
        {
            if (_insertHandlers.TryGetValue(entity.SchemaName, out var handler) && _entityStorage.NeedProcess(entity))
            {
                handler.OnInserted(entity);
            }
        }

        /// <summary>
        /// Same lookup-then-NeedProcess gate as OnInserted, using the update dictionary.
        /// </summary>
        public void OnUpdated(Entity entity)
        {
            if (_updateHandlers.TryGetValue(entity.SchemaName, out var handler) && _entityStorage.NeedProcess(entity))
            {
                handler.OnUpdated(entity);
            }
        }

        /// <summary>
        /// Deletions skip the NeedProcess check, so any registered schema's handler runs for every
        /// deleted entity.
        /// </summary>
        public void OnDeleted(Entity entity)
        {
            if (_deleteHandlers.TryGetValue(entity.SchemaName, out var handler))
            {
                handler.OnDeleted(entity);
            }
        }
    }
}
