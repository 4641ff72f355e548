/*
 * Exposes the loyalty program settings table for Entity Framework queries.
 */
using Microsoft.EntityFrameworkCore;

namespace Talneren.Loyalty.Processing.Application.Settings
{
    public interface ISettingsStorage
    {
        DbSet<LoyaltyProgramSetting> Setting { get; set; }
    }
}
