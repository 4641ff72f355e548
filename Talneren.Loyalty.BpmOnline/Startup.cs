/*
 * Builds the SimpleInjector container held in the static ServiceProvider and then subscribes
 * integration events to the RabbitMQ bus. ConfigureServices must run before
 * SubscribeToIntegrationEvents, because the latter resolves the retry bus and event handler from
 * ServiceProvider. Bus connection settings are loaded once through the user connection and
 * registered as a shared RabbitMqOptions instance. Subscriptions come from a fixed list plus, by
 * reflection, every concrete IntegrationEvent subclass in the loaded modules that carries
 * CustomIntegrationEventAttribute. Both entry points log failures and do not rethrow them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Microsoft.Extensions.Logging;
using Passbook.Generator;
using Common.Logging;
using Talneren.Common.Events;
using Talneren.Common.EventBusRabbitMq;
using Talneren.Loyalty.Achievements;
using Talneren.Loyalty.IntegrationEvents;
using Talneren.Loyalty.IntegrationEvents.Card;
using Talneren.Loyalty.IntegrationEvents.Contact;
using Talneren.Loyalty.IntegrationEvents.Product;
using Talneren.Loyalty.IntegrationEvents.Purchase;
using Talneren.Loyalty.IntegrationEvents.Refund;
using Talneren.Loyalty.BpmOnline.IntegrationEvents;
using Talneren.Loyalty.BpmOnline.Handlers;
using Talneren.Loyalty.BpmOnline.ModulesWorker;
using Talneren.Loyalty.BpmOnline.Services;
using Talneren.Loyalty.BpmOnline.Services.Achievements;
using Talneren.Loyalty.BpmOnline.Services.BonusBalance;
using Talneren.Loyalty.BpmOnline.Services.CallEntityHandlersService;
using Talneren.Loyalty.BpmOnline.Services.CustomFieldService;
using Talneren.Loyalty.BpmOnline.Services.EntityStorage;
using Talneren.Loyalty.BpmOnline.Services.Feed;
using Talneren.Loyalty.BpmOnline.Services.HandlerUserConnection;
using Talneren.Loyalty.BpmOnline.Services.License;
using Talneren.Loyalty.BpmOnline.Services.Promo;
using Talneren.Loyalty.BpmOnline.Services.Promocodes;
using Talneren.Loyalty.BpmOnline.Services.PromotionGroup;
using Talneren.Loyalty.BpmOnline.Services.PromotionTesting;
using Talneren.Loyalty.BpmOnline.Services.ReferralProgram;
using Talneren.Loyalty.BpmOnline.Services.RFM;
using Talneren.Loyalty.BpmOnline.Services.SegmentFilterStorage;
using Talneren.Loyalty.BpmOnline.Services.SendPriceListService;
using Talneren.Loyalty.BpmOnline.Services.SendSegmentService;
using Talneren.Loyalty.BpmOnline.Services.Settings;
using Talneren.Loyalty.BpmOnline.Services.Subscription;
using Talneren.Loyalty.BpmOnline.Services.UpdateSegmentService;
using Talneren.Loyalty.BpmOnline.Services.ChargeBonus;
using Talneren.Loyalty.LoyaltyVirtualCards.Service.AppleWallet;
using Talneren.Loyalty.LoyaltyVirtualCards.Service.GenerateCard;
using Talneren.Loyalty.LoyaltyVirtualCards.Service.GooglePay;
using Talneren.Tools.Service;
using Talneren.Tools.Service.JsonRequest;
using SimpleInjector;
using Terrasoft.Core;

namespace Talneren.Loyalty.BpmOnline
{
    public class Startup
    {
        #region Public

        /// <summary>
        /// Static and shared by the whole process: null until ConfigureServices first runs, and
        /// replaced by a new container on each later call.
        /// </summary>
        public static Container ServiceProvider;

        /// <summary>
        /// Registers every service as a singleton and then verifies the container. The
        /// useInMemoryCache flag selects SegmentCache when true and DisabledSegmentCache when
        /// false.
        /// </summary>
        public static void ConfigureServices(UserConnection userConnection, bool useInMemoryCache = true)
        {
            var logger = LogManager.GetLogger("Loyalty");
            logger.Info("Configure services started");
            
            
            try
            {
                // Assigned before any registration, so if a later step throws, ServiceProvider
                // still points at this unverified, partly filled container.
                ServiceProvider = new Container();

                // Any registration made with Lifestyle.Scoped on this container lives for one
                // async scope.
                ServiceProvider.Options.DefaultScopedLifestyle = new SimpleInjector.Lifestyles.AsyncScopedLifestyle();

                // EventBus
                
                ServiceProvider.RegisterInstance(userConnection);
                // Must follow the assignment above, because RegisterEventBus registers into the
                // static ServiceProvider rather than a passed container.
                RegisterEventBus(userConnection);
                
                // Event handlers are found in the assembly that declares IntegrationEventHandler
                // and are registered through the AddEventHandlers extension.
                Assembly assembly = Assembly.GetAssembly(typeof(IntegrationEventHandler));
                ServiceProvider.AddEventHandlers(assembly);
                
                // Services
                ServiceProvider.RegisterSingleton<global::Talneren.Scheduler.IScheduler, global::Talneren.Scheduler.Scheduler>();

                ServiceProvider.RegisterSingleton<IHandlerUserConnection, HandlerUserConnection>();
                ServiceProvider.RegisterSingleton<ISubscriptionConverter, SubscriptionConverter>();
                ServiceProvider.RegisterSingleton<ISubscriptionStorage, SubscriptionStorage>();
                ServiceProvider.RegisterSingleton<IRFMCalculateService, RFMCalculateService>();
                ServiceProvider.RegisterSingleton<IRFMSegmentService, RFMSegmentService>();
                ServiceProvider.RegisterSingleton<IRFMCalculateInitiationService, RFMCalculateInitiationService>();
                ServiceProvider.RegisterSingleton<IRFMSegmentInitiationService, RFMSegmentInitiationService>();
                ServiceProvider.RegisterSingleton<ISegmentFilterStorage, SegmentFilterStorage>();
                ServiceProvider.RegisterSingleton<ISendSegmentService, SendSegmentService>();
                ServiceProvider.RegisterSingleton<ISendPriceListService, SendPriceListService>();
                ServiceProvider.RegisterSingleton<IActivePromoStorage, ActivePromoStorage>();
                ServiceProvider.RegisterSingleton<IPromoBenefitStorage, PromoBenefitStorage>();
                ServiceProvider.RegisterSingleton<IPromoSegmentStorage, PromoSegmentStorage>();
                ServiceProvider.RegisterSingleton<IUpdatePromoSegmentService, UpdatePromoSegmentService>();
                ServiceProvider.RegisterSingleton<IUpdateSegmentService, UpdateSegmentService>();
                ServiceProvider.RegisterSingleton<ILaunchPromoService, LaunchPromoService>();
                ServiceProvider.RegisterSingleton<IPromotionGroupService, PromotionGroupService>();
                ServiceProvider.RegisterSingleton<IPromotionGroupStorage, PromotionGroupStorage>();
                ServiceProvider.RegisterSingleton<IStopPromoService, StopPromoService>();
                ServiceProvider.RegisterSingleton<ICompletePromoService, CompletePromoService>();
                ServiceProvider.RegisterSingleton<ICompleteReferralProgramService, CompleteReferralProgramService>();
                ServiceProvider.RegisterSingleton<IChargeBonusService, ChargeBonusService>();
                ServiceProvider.RegisterSingleton<IChargeBonusNamingService, ChargeBonusNamingService>();
                ServiceProvider.RegisterSingleton<ILicenseService, LicenseService>();
                ServiceProvider.RegisterSingleton<ICustomFieldService, CustomFieldService>();
                ServiceProvider.RegisterSingleton<IPromocodeService, PromocodeService>();
                ServiceProvider.RegisterSingleton<BonusMovementStorage>();
                ServiceProvider.RegisterSingleton<ContactBonusBalanceStorage>();
                ServiceProvider.RegisterSingleton<ContactBonusBalanceService>();
                ServiceProvider.RegisterSingleton<IContactBonusBalanceUpdateService, ContactBonusBalanceUpdateService>();
                ServiceProvider.RegisterSingleton<IAchievementStorage, AchievementStorage>();
                ServiceProvider.RegisterSingleton<AchievementProgressChecker>();
                // The Promocodes namespace is written out because an IPromocodeStorage also exists
                // in Talneren.Loyalty.Achievements, and PromocodeStorage is registered for both at
                // this line and below.
                ServiceProvider.RegisterSingleton<Talneren.Loyalty.BpmOnline.Services.Promocodes.IPromocodeStorage, Talneren.Loyalty.BpmOnline.Services.Promocodes.PromocodeStorage>();
                ServiceProvider.RegisterSingleton<IRewardService, RewardService>();
                // ContactBonusBalanceStorage is registered both as itself and as the achievements
                // IBonusBalanceStorage, so consumers of either service type receive it.
                ServiceProvider.RegisterSingleton<Talneren.Loyalty.Achievements.IBonusBalanceStorage, Talneren.Loyalty.BpmOnline.Services.BonusBalance.ContactBonusBalanceStorage>();
                ServiceProvider.RegisterSingleton<Talneren.Loyalty.Achievements.IPromocodeStorage, Talneren.Loyalty.BpmOnline.Services.Promocodes.PromocodeStorage>();
                ServiceProvider.RegisterSingleton<IGenerateCodeService, GenerateCodeService>();

                ServiceProvider.RegisterSingleton<ITestingPromotionService, TestingPromotionService>();
                ServiceProvider.RegisterSingleton<IProcessingRequestService, ProcessingRequestService>();
                ServiceProvider.RegisterSingleton<IGetTestingDataService, GetTestingDataService>();

                ServiceProvider.RegisterSingleton<IEntityStorage, EntityStorage>();
                ServiceProvider.RegisterSingleton<IGooglePayService, GooglePayService>();
                ServiceProvider.RegisterSingleton<IAppleWalletService, AppleWalletService>();
                ServiceProvider.RegisterSingleton<IGenerateCardService, GenerateCardService>();

                ServiceProvider.RegisterSingleton<ISearcherService, SearcherService>();
                ServiceProvider.RegisterSingleton<IJsonRequest, JsonRequest>();
                ServiceProvider.RegisterSingleton<PassGenerator>();
                // With useInMemoryCache false, ISegmentCache resolves to DisabledSegmentCache;
                // every other registration stays the same.
                if(useInMemoryCache)
                    ServiceProvider.RegisterSingleton<ISegmentCache, SegmentCache>();
                else
                    ServiceProvider.RegisterSingleton<ISegmentCache, DisabledSegmentCache>();
                ServiceProvider.RegisterSingleton<ISendSegmentCache, SendSegmentCache>();
                ServiceProvider.RegisterSingleton<IPromoFeedService, PromoFeedService>();
                ServiceProvider.RegisterSingleton<ICallEntityHandlersService, CallEntityHandlersService>();
                ServiceProvider.RegisterSingleton<ISubscriptionService, SubscriptionService>();
                ServiceProvider.RegisterSingleton<PromoCopyService>();
                
                ServiceProvider.RegisterSingleton<IIncreaseBonusChargeService, IncreaseBonusChargeService>();
                
                // One implementation, SendToEventBusHandler, serves the inserted, updated and
                // deleted handler interfaces.
                ServiceProvider.RegisterSingleton<IOnInsertedHandler, SendToEventBusHandler>();
                ServiceProvider.RegisterSingleton<IOnUpdatedHandler, SendToEventBusHandler>();
                ServiceProvider.RegisterSingleton<IOnDeletedHandler, SendToEventBusHandler>();
                ServiceProvider.RegisterSingleton<SendToQueueService>();
                
                ServiceProvider.RegisterSingleton<Handlers.ReferralProgram.ReferralHelper>();
                ServiceProvider.RegisterSingleton<ReferralProgramService>();
                

                // Verify creates each registration once and checks that all constructor
                // dependencies can be resolved. It throws on a missing or invalid registration,
                // which the catch below only logs.
                ServiceProvider.Verify();
                
                logger.Info("Configure services success");
            }
            catch (Exception e)
            {
                // The exception is not rethrown, so the caller cannot tell that configuration
                // failed except through this log entry.
                logger.Error("Configure services error", e);
            }
        }
        
        #endregion Public

        #region Private
        
         /// <summary>
         /// Reads the processing settings once, at configuration time, and registers them as a
         /// single RabbitMqOptions instance. StrictConsumeOrder is always set to true.
         /// </summary>
         private static void RegisterEventBus(UserConnection userConnection)
        {
            // This storage object is used for the load and is also registered as an instance
            // below, so consumers get the same storage.
            var processingSettingsStorage = new ProcessingSettingsStorage(userConnection);
            var processingSettings = processingSettingsStorage.Load();
            var options = new RabbitMqOptions
            {
                HostName = processingSettings.RabbitMqHost,
                UserName = processingSettings.RabbitMqUser,
                Password = processingSettings.RabbitMqPassword,
                VirtualHost = processingSettings.RabbitMqVirtualHost,
                ExchangeName = processingSettings.RabbitMqExchangeName,
                QueueName = processingSettings.RabbitMqQueueName,
                StrictConsumeOrder = true
            };
            ServiceProvider.RegisterInstance(options);
            ServiceProvider.RegisterInstance(processingSettingsStorage);
            ServiceProvider.RegisterSingleton<ILogger<EventBusRabbitMq>, Logger<EventBusRabbitMq>>();
            ServiceProvider.RegisterSingleton<IEventBus, EventBusRabbitMq>();
            ServiceProvider.RegisterSingleton<IEventLog, EventLog>();
            ServiceProvider.RegisterSingleton<IEventErrorLog, EventErrorLog>();
            ServiceProvider.RegisterSingleton<IRetryEventBus, RetryEventBus>();
            
            // Registered as a concrete type, so the container injects the IEventBus registered
            // above into it.
            ServiceProvider.RegisterSingleton<EventBusReconnectService>();
        }

        /// <summary>
        /// Needs ConfigureServices to have run first. If ServiceProvider is still null, the
        /// resulting exception is caught and logged like any other subscription failure.
        /// </summary>
        public static void SubscribeToIntegrationEvents()
        {
            var logger = LogManager.GetLogger("Loyalty");

            try
            {
                
                // Subscriptions go through IRetryEventBus rather than IEventBus.
                IRetryEventBus eventBus = ServiceProvider.GetInstance<IRetryEventBus>();
                IEventHandler eventHandler = ServiceProvider.GetInstance<IEventHandler>();
                
                // Each entry pairs an event name string with its event type. Every entry delegates
                // to the same generic eventHandler.Handle, so dispatch depends only on the type
                // argument.
                var subscriptionConfig = new SubscriptionConfig();
                subscriptionConfig.Subscribe<PurchaseCreatedEvent>("PurchaseCreated", e => eventHandler.Handle(e));
                subscriptionConfig.Subscribe<PurchaseUpdatedEvent>("PurchaseUpdated", e => eventHandler.Handle(e));
                subscriptionConfig.Subscribe<PurchaseCompletedEvent>("PurchaseCompleted", e => eventHandler.Handle(e));
                subscriptionConfig.Subscribe<RefundCreatedEvent>("RefundCreated", e => eventHandler.Handle(e));
                subscriptionConfig.Subscribe<ContactCreatedEvent>("ContactCreated", e => eventHandler.Handle(e));
                subscriptionConfig.Subscribe<ContactUpdatedEvent>("ContactUpdated", e => eventHandler.Handle(e));
                subscriptionConfig.Subscribe<ContactSubscriptionsUpdatedEvent>("ContactSubscriptionsUpdated", e => eventHandler.Handle(e));
                subscriptionConfig.Subscribe<PhoneConfirmedEvent>("PhoneConfirmed", e => eventHandler.Handle(e));
                subscriptionConfig.Subscribe<CardCreatedEvent>("CardCreated", e => eventHandler.Handle(e));
                subscriptionConfig.Subscribe<CardUpdatedEvent>("CardUpdated", e => eventHandler.Handle(e));
                subscriptionConfig.Subscribe<ProductCreatedEvent>("ProductCreated", e => eventHandler.Handle(e));
                subscriptionConfig.Subscribe<TrackContactEvent>("TrackContact", e => eventHandler.Handle(e));
                // Fully qualified because these event types live in their own namespaces, which
                // are not imported above.
                subscriptionConfig.Subscribe<Talneren.Loyalty.IntegrationEvents.PromoCode.ReferralUsedEvent>("ReferralUsed", e => eventHandler.Handle(e));
                subscriptionConfig.Subscribe<Talneren.Loyalty.IntegrationEvents.ChargeBonus.BonusChargedEvent>("BonusCharged", e => eventHandler.Handle(e));

                // Custom module events are added to the same config before the single Subscribe
                // call below, so fixed and custom subscriptions are registered together.
                AddSubscriptionsCustomEvents(subscriptionConfig, eventHandler);
                
                eventBus.Subscribe(subscriptionConfig);
                
                logger.Info("RabbitMQ subscription success");
            }
            catch (Exception e)
            {
                logger.Error("RabbitMQ subscription failed", e);
            }
        }
        
        /// <summary>
        /// Collects every defined type from each assembly in GlobalConfiguration.Modules. With no
        /// modules the list stays empty, and no custom subscriptions are added.
        /// </summary>
        private static void AddSubscriptionsCustomEvents(SubscriptionConfig subscriptionConfig, IEventHandler eventHandler)
        {
            var types = new List<Type>();
            
            foreach (var module in GlobalConfiguration.Modules)
            {
                types.AddRange(module.Assembly.DefinedTypes.Select(t => t.AsType()));
            }
            
            RegisterSubscriptions(types, subscriptionConfig, eventHandler);
            
        }
        
        private static void RegisterSubscriptions(
            IEnumerable<Type> typeToRegisters, SubscriptionConfig subscriptionConfig,
            IEventHandler eventHandler)
        {
            // Looks up a public method named Handle on the handler's runtime type. It must be a
            // single, generic method taking one argument, because it is later closed with
            // MakeGenericMethod and bound to Action<T>.
            var handleMethodInfo = eventHandler.GetType().GetMethod("Handle");
            var subscribeMethodInfo = subscriptionConfig.GetType().GetMethod("Subscribe");

            // IsSubclassOf excludes IntegrationEvent itself but includes indirect subclasses.
            // Abstract types are dropped because no instance of them can be delivered.
            IEnumerable<Type> registeredTypes = typeToRegisters.Where(x => x.GetTypeInfo().IsSubclassOf(typeof(IntegrationEvent))
                        && !x.GetTypeInfo().IsAbstract);
            
                    foreach (var type in registeredTypes)
                    {
                        // For an event type Foo this yields Action<Foo>, the delegate type
                        // Handler<Foo> is constructed with below.
                        var actionType = typeof(Action<>).MakeGenericType(type);
                        var customAttribute = type.GetCustomAttributes<Loyalty.ModulesWorker.Attributes.Events.CustomIntegrationEventAttribute>()
                            .FirstOrDefault();
                        // Only types carrying the attribute are subscribed, and if a type has
                        // several such attributes only the first one's EventName is used.
                        if (customAttribute == null)
                            continue;
                        var name = customAttribute.EventName;
                        // Binds Handle<Foo> on the existing eventHandler instance. CreateDelegate
                        // throws ArgumentException if its signature does not fit Action<Foo>,
                        // which aborts the whole loop and is logged by the caller's catch.
                        var action = Delegate.CreateDelegate(actionType, eventHandler, handleMethodInfo.MakeGenericMethod(type));
                        var handlerTypeGen = typeof(Handler<>).MakeGenericType(type);
                        // Adds to the Subscriptions list directly instead of calling the generic
                        // Subscribe<T>, wrapping the action in a Handler<T> built through its
                        // constructor. Repeated event names are each added, with no deduplication.
                        subscriptionConfig.Subscriptions.Add(new Subscription(name, (IHandler) Activator.CreateInstance(handlerTypeGen, action)));
                    }
        }

        #endregion

       
    }
}
