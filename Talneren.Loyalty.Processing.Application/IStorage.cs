/*
 * Data access contract that exposes an EF Core DbSet for each domain entity. It also includes
 * event logging, a unit of work, migration and disposal. Handlers query these sets, add entities
 * to them and commit with SaveChanges, as the completion handler does.
 */
using System;
using Microsoft.EntityFrameworkCore;
using Talneren.Common;
using Talneren.Common.Events;
using Talneren.Loyalty.Processing.Domain;

namespace Talneren.Loyalty.Processing.Application
{
    public interface IStorage: IEventLog, IUnitOfWork, IMigrator, IDisposable
    {
        /// <summary>
        /// Each DbSet supports LINQ queries with Include, as well as Add and AddRange. Entities
        /// added through a set are written at the next SaveChanges.
        /// </summary>
        DbSet<Domain.Shop> Shop { get; set; }
        DbSet<Cashdesk> Cashdesk { get; set; }
        DbSet<Domain.Card> Card { get; set; }
        DbSet<Purchase> Purchase { get; set; }
        DbSet<Refund> Refund { get; set; }
        DbSet<Contact> Contact { get; set; }
        DbSet<Product> Product { get; set; }
        DbSet<ProductSegment> ProductSegment { get; set; }
        DbSet<ContactSegment> ContactSegment { get; set; }
        DbSet<ShopSegment> ShopSegment { get; set; }
        DbSet<Promotion> Promotion { get; set; }
        DbSet<PromoGroup> PromoGroup { get; set; }
        DbSet<BonusType> BonusType { get; set; }
        DbSet<BonusCharge> BonusCharge { get; set; }
        DbSet<BonusExpense> BonusExpense { get; set; }
        DbSet<PromoCode> PromoCode { get; set; }
        DbSet<PromoCodePool> PromoCodePool { get; set; }
        DbSet<Domain.Brand> Brand { get; set; }
        DbSet<ContactInSegment> ContactInSegment { get; set; }
        DbSet<ProductInSegment> ProductInSegment { get; set; }
        DbSet<PriceList> PriceList { get; set; }
        DbSet<ProductPrice> ProductPrice { get; set; }
        
        Guid WorkspaceId { get; set; }
        void Reset();
        void DeleteWorkspace();
        void Detach(object entity);
    }
}
