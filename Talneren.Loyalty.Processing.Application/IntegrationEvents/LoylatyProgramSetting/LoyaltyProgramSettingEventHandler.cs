/*
 * Receives setting-updated integration events and writes each event's Id and Value through the
 * loyalty program configuration. With LoyaltyProgramConfiguration as the implementation, this
 * updates or inserts the stored setting, saves it, and evicts the cached copy of an existing one.
 */
using Talneren.Common.Events;
using Talneren.Loyalty.IntegrationEvents.LoyaltyProgramSettings;
using Talneren.Loyalty.Processing.Application.Settings;

namespace Talneren.Loyalty.Processing.Application.IntegrationEvents.LoylatyProgramSetting
{
    public class LoyaltyProgramSettingEventHandler : IIntegrationEventHandler<LoyaltyProgramSettingUpdatedEvent>
    {
        private readonly ILoyaltyProgramConfiguration _loyaltyConfiguration;

        public LoyaltyProgramSettingEventHandler(ILoyaltyProgramConfiguration loyaltyConfiguration)
        {
            _loyaltyConfiguration = loyaltyConfiguration;
        }

        public void Handle(LoyaltyProgramSettingUpdatedEvent @event)
        {
            _loyaltyConfiguration.SetValue(@event.Id, @event.Value);
        }
    }
}
