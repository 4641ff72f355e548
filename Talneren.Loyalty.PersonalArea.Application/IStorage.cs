/*
 * The application's data access surface: one EF Core DbSet per stored entity, combined with the
 * inherited event log, unit of work, migration and disposal contracts. Handlers query and add
 * entities through these sets, record integration events with SaveEvent and commit with
 * SaveChanges, as the card assignment handler does.
 */
using System;
using Microsoft.EntityFrameworkCore;
using Talneren.Common;
using Talneren.Common.Events;
using Talneren.Loyalty.PersonalArea.Domain;
using Talneren.Loyalty.PersonalArea.Domain.ContactEvents;
using Talneren.Loyalty.PersonalArea.Domain.Subscriptions;

namespace Talneren.Loyalty.PersonalArea.Application
{
    public interface IStorage : IEventLog, IUnitOfWork, IMigrator, IDisposable
    {
        DbSet<Contact> Contact { get; set; }
        
        DbSet<Card> Card { get; set; }
        
        DbSet<Purchase> Purchase { get; set; }
        
        DbSet<BonusType> BonusType { get; set; }
        
        DbSet<BonusCharge> BonusCharge { get; set; }
        
        DbSet<BonusExpense> BonusExpense { get; set; }
        
        DbSet<Promotion> Promotion { get; set; }
        
        DbSet<PromoCode> PromoCode { get; set; }

        DbSet<PromoCodePool> PromoCodePool { get; set; }
        
        DbSet<Shop> Shop { get; set; }
        
        DbSet<Product> Product { get; set; }
        
        /// <summary>
        /// Phone and email black lists are kept in separate sets with their own item types.
        /// </summary>
        DbSet<BlackListItemPhone> PhoneBlackList { get; set; }
        
        DbSet<BlackListItemEmail> EmailBlackList { get; set; }
        
        DbSet<Brand> Brand { get; set; }
        
        DbSet<SubscriptionType> SubscriptionType { get; set; }
        
        DbSet<UnsubscribeReason> UnsubscribeReason { get; set; }
        
        DbSet<ContactEvent> ContactEvent { get; set; }
        
        DbSet<ContactEventType> ContactEventType { get; set; }
    }
}
