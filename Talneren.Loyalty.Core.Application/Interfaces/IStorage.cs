/*
 * Defines the storage contract that the handlers use. It exposes an EF Core DbSet for each loyalty
 * table and inherits event logging, unit-of-work, migration and disposal. Beside the typed sets it
 * offers a generic Get by entity class, plus Query, Add, Delete and Update that address tables by
 * name. Columns on entity objects can also be read and written by name. Handlers change tracked
 * entities through the sets and then call SaveChanges.
 */
using System;
using System.Linq;
using Microsoft.EntityFrameworkCore;
using Talneren.Common;
using Talneren.Common.Events;
using Talneren.Loyalty.Core.DB.Events;
using Talneren.Loyalty.Core.DB.Model;

namespace Talneren.Loyalty.Core.Application.Interfaces;

public interface IStorage :
    IEventLog,
    IUnitOfWork,
    IMigrator,
    IDisposable
{
    public DbSet<Shop> Shop { get; set; }
    public DbSet<Cashdesk> Cashdesk { get; set; }
    public DbSet<Card> Card { get; set; }
    public DbSet<Contact> Contact { get; set; }
    public DbSet<Product> Product { get; set; }
    public DbSet<ProductSegment> ProductSegment { get; set; }
    public DbSet<ContactSegment> ContactSegment { get; set; }
    public DbSet<ShopSegment> ShopSegment { get; set; }
    public DbSet<Promotion> Promotion { get; set; }
    public DbSet<PromoGroup> PromoGroup { get; set; }
    public DbSet<BonusType> BonusType { get; set; }
    public DbSet<BonusCharge> BonusCharge { get; set; }
    public DbSet<BonusExpense> BonusExpense { get; set; }
    public DbSet<Purchase> Purchase { get; set; }
    public DbSet<Refund> Refund { get; set; }
    public DbSet<PromoCode> PromoCode { get; set; }
    public DbSet<PromoCodePool> PromoCodePool { get; set; }
    public DbSet<ReferralUsed> ReferralUsed { get; set; }
    public DbSet<Brand> Brand { get; set; }
    public DbSet<ContactInSegment> ContactInSegment { get; set; }
    public DbSet<ProductInSegment> ProductInSegment { get; set; }
    public DbSet<PriceList> PriceList { get; set; }
    public DbSet<ProductPrice> ProductPrice { get; set; }
    public DbSet<EventLogItem> EventLog { get; set; }
    /// <summary>
    /// Blacklist entries live in two separate sets, and the blacklist handler routes values between
    /// them by whether they contain '@'.
    /// </summary>
    public DbSet<BlackListItemPhone> PhoneBlackList { get; set; }
    public DbSet<BlackListItemEmail> EmailBlackList { get; set; }
    public DbSet<SubscriptionType> SubscriptionType { get; set; }
    public DbSet<UnsubscribeReason> UnsubscribeReason { get; set; }
    public DbSet<ContactEvent> ContactEvent { get; set; }
    public DbSet<ContactEventType> ContactEventType { get; set; }
    public DbSet<ReferralProgram> ReferralProgram { get; set; }
    public DbSet<PromotionFrom> PromotionFrom { get; set; }
    public DbSet<PromotionTo> PromotionTo { get; set; }
    public DbSet<ReferralPromotionUsed> ReferralPromotionUsed { get; set; }

    /// <summary>
    /// Returns the DbSet for any entity class, so code can work with a table chosen by type
    /// parameter rather than by one of the named properties.
    /// </summary>
    public DbSet<TEntity> Get<TEntity>() where TEntity : class;

    /// <summary>
    /// Rows come back typed as BaseEntity, so callers reach entity-specific data by casting or
    /// through GetEntityColumnValue.
    /// </summary>
    public IQueryable<BaseEntity> Query(string tableName);

    /// <summary>
    /// The table is chosen by name and the value is untyped, so a mismatch between table and value
    /// type is not caught at compile time.
    /// </summary>
    public void Add(string tableName, object value);
    public void Delete(string tableName, object value);
    public void Update(string tableName, object value);

    /// <summary>
    /// Reads or writes a column by name on an entity object, which pairs with Query when the
    /// concrete entity type is not known.
    /// </summary>
    public object GetEntityColumnValue(object entity, string columnName);
    public void SetEntityColumnValue(object entity, string columnName, object value);
}
