/*
 * Exposes an Entity Framework DbSet of loyalty program settings as a settable property.
 */
using Microsoft.EntityFrameworkCore;
using Talneren.Loyalty.Processing.Application.Objects;

namespace Talneren.Loyalty.Processing.Application
{
    public interface ISettingsStorage
    {
        DbSet<LoyaltyProgramSetting> Setting { get; set; }
    }
}
