/*
 * Background service that connects the host to the event bus. On start it registers a fixed list
 * of integration-event types, each under its routing name and all routed to one shared handler,
 * then hands outbound publishing to ISendToEventBusService with the host's stopping token. The
 * class also holds a polling loop that publishes each stored event and deletes it from storage,
 * and a helper that applies storage migrations. Scoped storage is always resolved through a fresh
 * scope from the root provider.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;
using Talneren.Common.Events;
using Talneren.Loyalty.IntegrationEvents;
using Talneren.Loyalty.IntegrationEvents.BonusType;
using Talneren.Loyalty.IntegrationEvents.Brand;
using Talneren.Loyalty.IntegrationEvents.Card;
using Talneren.Loyalty.IntegrationEvents.Cashdesk;
using Talneren.Loyalty.IntegrationEvents.ChargeBonus;
using Talneren.Loyalty.IntegrationEvents.Contact;
using Talneren.Loyalty.IntegrationEvents.ExpenseBonus;
using Talneren.Loyalty.IntegrationEvents.PriceList;
using Talneren.Loyalty.IntegrationEvents.Product;
using Talneren.Loyalty.IntegrationEvents.Promo;
using Talneren.Loyalty.IntegrationEvents.PromoCode;
using Talneren.Loyalty.IntegrationEvents.PromoCodePool;
using Talneren.Loyalty.IntegrationEvents.PromoGroup;
using Talneren.Loyalty.IntegrationEvents.Purchase;
using Talneren.Loyalty.IntegrationEvents.Segments.ContactSegment;
using Talneren.Loyalty.IntegrationEvents.Segments.ProductSegment;
using Talneren.Loyalty.IntegrationEvents.Segments.ShopSegment;
using Talneren.Loyalty.IntegrationEvents.Shop;
using Talneren.Loyalty.Processing.Application;
using Talneren.Loyalty.Processing.Workspaces.Application;

namespace Talneren.Loyalty.Processing.WebApi.Infrastructure
{
    public class EventBusHostedService : BackgroundService
    {
        private readonly IEventBus _eventBus;
        /// <summary>
        /// Root provider. Scoped services such as IStorage are taken from a scope created per use,
        /// not resolved from it directly.
        /// </summary>
        private readonly IServiceProvider _services;
        private readonly IEventHandler _eventHandler;
        private readonly ILogger<EventBusHostedService> _logger;
        /// <summary>
        /// Used only to draw the random delay between polling passes.
        /// </summary>
        private readonly Random _random = new();

        public EventBusHostedService(IEventBus eventBus, IServiceProvider services, IEventHandler eventHandler, ILogger<EventBusHostedService> logger)
        {
            _eventBus = eventBus;
            _services = services;
            _eventHandler = eventHandler;
            _logger = logger;
        }

        /// <summary>
        /// Subscriptions are set up before outbound sending is started, and the stopping token is
        /// passed on so the sender can stop with the host.
        /// </summary>
        protected override async Task ExecuteAsync(CancellationToken stoppingToken)
        {
            SubscribeToEvents();
            // GetService returns null for an unregistered service, so ISendToEventBusService must
            // be registered or this call throws.
            _services.GetService<ISendToEventBusService>().CreateSendToEventBusTasks(stoppingToken);
        }

        /// <summary>
        /// A new scope gives a storage instance that is disposed when the method returns, after its
        /// migrations have been applied.
        /// </summary>
        private void ApplyMigrations()
        {
            using var scope = _services.CreateScope();
            var storage = scope.ServiceProvider.GetService<IStorage>();
            storage.ApplyMigrations();
        }

        /// <summary>
        /// Polls stored events until stopping is requested. While the bus reports a connection it
        /// publishes each event by type and body, then deletes it by id. An event is removed only
        /// after Publish returns without throwing. If event k fails, the ones before it are already
        /// deleted and it and later ones stay stored for the next pass. Any exception in a pass is
        /// logged and the loop goes on.
        /// </summary>
        private async Task CreateSendToEventBusTask(CancellationToken stoppingToken)
        {
            while (!stoppingToken.IsCancellationRequested)
            {
                try
                {
                    // While disconnected nothing is read, so stored events wait until the
                    // connection returns.
                    if (_eventBus.IsConnected)
                    {
                        using var scope = _services.CreateScope();
                        // A new scope per pass gives fresh storage each time. The storage must
                        // also implement IEventLog; otherwise the cast throws, and the catch below
                        // logs it.
                        var storage = (IEventLog) scope.ServiceProvider.GetService<IStorage>();
                        var events = storage.GetEvents();
                        if(events.Count > 0)
                        {
                            foreach (var evt in events)
                            {
                                _eventBus.Publish(evt.Type, evt.Body);
                                storage.DeleteEvent(evt.Id);
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    _logger.LogError(ex, "SendToEventBusJob error");
                }

                // The upper bound of Random.Next is exclusive, so the wait is 1000–2499 ms. For
                // example, a draw of 1800 starts the next pass 1.8 s after this one ends.
                var delayMs = _random.Next(1000, 2500) ;
                // This call is outside the try. Cancellation during the delay throws
                // TaskCanceledException out of the method instead of ending the while loop
                // normally.
                await Task.Delay(delayMs, stoppingToken);
            }
        }

        /// <summary>
        /// Each Subscribe pairs an event type with the name it is registered under, and all of them
        /// share the generic EventHandler. An event type that is not listed here is not subscribed
        /// by this service.
        /// </summary>
        private void SubscribeToEvents()
        {
            var config = new SubscriptionConfig();
            config.Subscribe<CardCreatedEvent>("CardCreated", EventHandler);
            config.Subscribe<ContactCreatedEvent>("ContactCreated", EventHandler);
            config.Subscribe<ContactMergedEvent>("ContactMerged", EventHandler);
            config.Subscribe<ProductCreatedEvent>("ProductCreated", EventHandler);
            config.Subscribe<ProductSegmentCreatedEvent>("ProductSegmentCreated", EventHandler);
            config.Subscribe<ShopCreatedEvent>("ShopCreated", EventHandler);
            config.Subscribe<ContactSegmentCreatedEvent>("ContactSegmentCreated", EventHandler);
            config.Subscribe<ShopSegmentCreatedEvent>("ShopSegmentCreated", EventHandler);
            config.Subscribe<PromoCodeCreatedEvent>("PromoCodeCreated", EventHandler);
            config.Subscribe<PromoCodePoolCreatedEvent>("PromoCodePoolCreated", EventHandler);
            config.Subscribe<CashdeskCreatedEvent>("CashdeskCreated", EventHandler);
            config.Subscribe<BrandCreatedEvent>("BrandCreated", EventHandler);
            config.Subscribe<BonusTypeCreatedEvent>("BonusTypeCreated", EventHandler);

            config.Subscribe<CardUpdatedEvent>("CardUpdated", EventHandler);
            config.Subscribe<ProductUpdatedEvent>("ProductUpdated", EventHandler);
            config.Subscribe<ShopUpdatedEvent>("ShopUpdated", EventHandler);
            config.Subscribe<ContactUpdatedEvent>("ContactUpdated", EventHandler);
            config.Subscribe<ContactSegmentUpdatedEvent>("ContactSegmentUpdated", EventHandler);
            config.Subscribe<ShopSegmentUpdatedEvent>("ShopSegmentUpdated", EventHandler);
            config.Subscribe<ProductSegmentUpdatedEvent>("ProductSegmentUpdated", EventHandler);
            config.Subscribe<PriceListUpdatedEvent>("PriceListUpdated", EventHandler);
            config.Subscribe<ProductPriceDeletedEvent>("ProductPriceDeleted", EventHandler);
            config.Subscribe<PromoCodeUpdatedEvent>("PromoCodeUpdated", EventHandler);
            config.Subscribe<PromoCodePoolUpdatedEvent>("PromoCodePoolUpdated", EventHandler);
            config.Subscribe<CashdeskUpdatedEvent>("CashdeskUpdated", EventHandler);
            config.Subscribe<BrandUpdatedEvent>("BrandUpdated", EventHandler);
            config.Subscribe<BonusTypeUpdatedEvent>("BonusTypeUpdated", EventHandler);
            config.Subscribe<PromoLaunchedEvent>("PromoLaunched", EventHandler);
            config.Subscribe<PromoStoppedEvent>("PromoStopped", EventHandler);
            config.Subscribe<PromoUpdatedEvent>("PromoUpdated", EventHandler);
            config.Subscribe<BonusChargedEvent>("BonusCharged", EventHandler);
            config.Subscribe<BonusExpensedEvent>("BonusExpensed", EventHandler);

            config.Subscribe<ContactDeletedEvent>("ContactDeleted", EventHandler);
            config.Subscribe<PurchaseDeletedEvent>("PurchaseDeleted", EventHandler);
            config.Subscribe<BonusChargeDeletedEvent>("BonusChargeDeleted", EventHandler);
            config.Subscribe<BonusExpenseDeletedEvent>("BonusExpenseDeleted", EventHandler);
            config.Subscribe<BonusTypeDeletedEvent>("BonusTypeDeleted", EventHandler);
            config.Subscribe<BrandDeletedEvent>("BrandDeleted", EventHandler);
            config.Subscribe<CardDeletedEvent>("CardDeleted", EventHandler);
            config.Subscribe<ShopDeletedEvent>("ShopDeleted", EventHandler);
            config.Subscribe<PromoGroupCreatedEvent>("PromoGroupCreated", EventHandler);
            config.Subscribe<PromoGroupUpdatedEvent>("PromoGroupUpdated", EventHandler);
            config.Subscribe<PromoGroupDeletedEvent>("PromoGroupDeleted", EventHandler);
            // The workspace events come from the Workspaces.Application namespace rather than the
            // IntegrationEvents packages, but they are routed in the same way.
            config.Subscribe<WorkspaceAddedEvent>("WorkspaceAdded", EventHandler);
            config.Subscribe<WorkspaceDeletedEvent>("WorkspaceDeleted", EventHandler);

            // The collected subscriptions reach the bus in one call, after the whole list has been
            // built.
            _eventBus.Subscribe(config);
        }

        /// <summary>
        /// Generic so that one method can serve as the typed callback for every Subscribe&lt;T&gt;.
        /// It forwards the event unchanged to the injected IEventHandler.
        /// </summary>
        private void EventHandler<T>(T e) where T : IntegrationEvent
        {
            _eventHandler.Handle(e);
        }
    }
}
