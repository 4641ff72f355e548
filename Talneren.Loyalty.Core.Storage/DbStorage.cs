/*
 * Maps the loyalty domain (shops, cards, contacts, products, promotions, bonuses, purchases,
 * refunds, blacklists, subscriptions, contact events) onto one Entity Framework Core context,
 * which also serves as storage, event log, unit of work and migrator. SaveChanges stamps audit
 * fields on BaseEntity rows before handing off to the base implementation. OnModelCreating
 * configures keys, indexes, owned types, byte-array and jsonb conversions, delete rules and seed
 * rows. It then registers entity types and extra columns from module assemblies and records each
 * concrete BaseEntity type's full and short name in
 * EntityModulesNamespacesMapper.ModuleEntityTypes. The name-based Query, Add, Delete and Update
 * methods resolve table names through that list, so they work only after the model has been built.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text.Json;
using Microsoft.EntityFrameworkCore;
using Metadata = Microsoft.EntityFrameworkCore.Metadata;
using Talneren.Loyalty.Core.Application.Interfaces;
using Talneren.Loyalty.Core.Storage;

using Talneren.Common.Events;
using Talneren.Loyalty.Core.DB.Model;
using Talneren.Loyalty.Core.DB.Benefits.AllowBonusPaymentBenefit;
using Talneren.Loyalty.Core.DB.Benefits.Conditions;
using Talneren.Loyalty.Core.DB.Benefits.ChargeBonusBenefit;
using Talneren.Loyalty.Core.DB.Benefits.FixedPriceBenefit;
using Talneren.Loyalty.Core.DB.Benefits.DiscountBenefit;
using Talneren.Loyalty.Core.DB.Enums;
using System.Diagnostics;
using Talneren.Loyalty.ModulesWorker.Attributes.DB;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using Talneren.Loyalty.Core.DB.Events;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Internal;
using Talneren.Loyalty.ModulesWorker.Attributes;

namespace Talneren.Loyalty.Core.Storage
{
    /// <summary>
    /// One context type carries several roles. Callers reach the same change tracker whether they
    /// use the typed DbSets, the name-based unit-of-work methods or the event log, so everything
    /// they stage is written by a single SaveChanges.
    /// </summary>
    public class DbStorage : DbContext, IStorage, IEventLog, Talneren.Common.IUnitOfWork, Talneren.Common.IMigrator
    {
        #region Members

        public DbSet<Shop> Shop { get; set; }
        public DbSet<Cashdesk> Cashdesk { get; set; }

        /// <summary>
        /// Card numbers are unique and required by the model configuration below.
        /// </summary>
        public DbSet<Card> Card { get; set; }

        public DbSet<Contact> Contact { get; set; }

        public DbSet<Product> Product { get; set; }

        public DbSet<ProductSegment> ProductSegment { get; set; }

        public DbSet<ContactSegment> ContactSegment { get; set; }

        public DbSet<ShopSegment> ShopSegment { get; set; }

        /// <summary>
        /// Promotions own their benefits, conditions, shop and segment links, and promo code pools,
        /// so these load and save as part of the promotion rather than through sets of their own.
        /// </summary>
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

        /// <summary>
        /// Rows here are staged by SaveEvent, read in Id order by GetEvents and removed one by one
        /// by DeleteEvent.
        /// </summary>
        public DbSet<EventLogItem> EventLog { get; set; }

        /// <summary>
        /// Both blacklist tables are seeded with fixed rows in OnModelCreating.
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
        /// Holds the sender name that SaveEvent writes into every event's From field. It is set
        /// once in the constructor.
        /// </summary>
        private EventLogOptions EventLogOptions { get; set; }

        #endregion

        #region ctor

        /// <summary>
        /// The options carry the provider and connection settings. The sender name is fixed to
        /// "loyalty" for every instance.
        /// </summary>
        public DbStorage(DbContextOptions<DbStorage> options = null)
            :base(options)
        {
            EventLogOptions = new EventLogOptions
            {
                SenderName = "loyalty"
            };
        }

        #endregion

        #region DbContext

        /// <summary>
        /// Only the parameterless save is overridden. Entries that are not BaseEntity are saved
        /// without any stamping.
        /// </summary>
        public override int SaveChanges()
        {
            // A single timestamp is taken so that every entity written by this save gets the same
            // CreatedOn and ModifiedOn value.
            var now = DateTime.UtcNow;

            // New entities get both timestamps set to the same instant, so a freshly inserted row
            // has CreatedOn equal to ModifiedOn.
            foreach (var changedEntity in ChangeTracker.Entries<BaseEntity>().Where(e => e.State == EntityState.Added))
            {
                changedEntity.Entity.CreatedOn = now;
                changedEntity.Entity.ModifiedOn = now;
                // ItemSource is treated as nullable. Both null and Guid.Empty count as unset and
                // are replaced with the constant source Id from Application.Constants, which is
                // also one of the two seeded ItemSource rows. A non-empty source chosen by the
                // caller is kept.
                if (changedEntity.Entity.ItemSource == null || changedEntity.Entity.ItemSource == Guid.Empty)
                {
                    changedEntity.Entity.ItemSource = Application.Constants.GetCreatioSource.Id;
                }
            }

            // The query is materialized before the loop, so the entries to stamp are fixed before
            // any ModifiedOn is assigned. Only ModifiedOn changes here; CreatedOn of existing rows
            // is left alone.
            var modifiedEntities = ChangeTracker
            .Entries<BaseEntity>()
            .Where(e => e.State == EntityState.Modified).ToList();
            
            foreach (var changedEntity in modifiedEntities)
            {
                changedEntity.Entity.ModifiedOn = now;
            }

            // The stamps above are ordinary property changes, so the base save writes them in the
            // same statement batch as the caller's changes.
            return base.SaveChanges();
        }



        /// <summary>
        /// Builds the EF model once per context model. Several entities are configured in more than
        /// one place, and later calls on the same builder add to the earlier configuration. The
        /// calls that feed the name lookup come last, after all fixed mappings.
        /// </summary>
        protected override void OnModelCreating(ModelBuilder builder)
        {
            base.OnModelCreating(builder);

            // Product codes must be present and unique across all products.
            builder.Entity<Product>().HasIndex(e => e.Code).IsUnique(true);
            builder.Entity<Product>().Property(e => e.Code).IsRequired(true);

            builder.Entity<ProductSegment>().Property(e => e.Name).IsRequired(true);

            builder.Entity<Card>().HasIndex(e => e.Number).IsUnique(true);

            builder.Entity<Card>().Property(e => e.Number).IsRequired(true);

            builder.Entity<Shop>().Property(e => e.Name).IsRequired(true);
            builder.Entity<Shop>().HasIndex(e => e.Code).IsUnique(true);
            builder.Entity<Shop>().Property(e => e.Code).IsRequired(true);

            builder.Entity<ShopSegment>().Property(e => e.Name).IsRequired(true);

            builder.Entity<Brand>().HasIndex(e => e.Code).IsUnique(true);
            builder.Entity<Brand>().Property(e => e.Code).IsRequired(true);

            builder.Entity<Cashdesk>().HasIndex(e => e.Code).IsUnique(true);
            builder.Entity<Cashdesk>().Property(e => e.Code).IsRequired(true);

            // External ids live in their own table, Contact_ExternalIds, keyed by the pair of Name
            // and Value. The same pair therefore cannot appear twice, even under different
            // contacts.
            builder.Entity<Contact>()
                .OwnsMany(c => c.ExternalIds, e =>
                {
                    e.ToTable("Contact_ExternalIds");
                    e.HasKey(nameof(Core.DB.Model.ExternalId.Name), nameof(Core.DB.Model.ExternalId.Value));
                });


            builder.Entity<ContactSegment>().Property(e => e.Name).IsRequired(true);

            builder.Entity<PromoGroup>().Property(p => p.Name).IsRequired(true);
            // Nodes is left out of the model, so it is never loaded or saved and must be filled in
            // memory if it is needed.
            builder.Entity<PromoGroup>().Ignore(p => p.Nodes);
            // Seeds the root group so that the default GroupId on promotions always points at an
            // existing row.
            builder.Entity<PromoGroup>().HasData(Core.DB.Model.PromoGroup.Root);

            builder.Entity<Promotion>().Property(p => p.Name).IsRequired(true);
            // A promotion inserted without a group gets the root group's Id from the database
            // default.
            builder.Entity<Promotion>().Property(p => p.GroupId).HasDefaultValue(Core.DB.Model.PromoGroup.Root.Id).IsRequired(true);
            builder.Entity<Promotion>().HasOne(p => p.Group).WithMany(p => p.Promotions);
            // The validity period is stored in the promotion's own table. Its DaysOfWeek array is
            // stored as bytes of the enum values, so [Monday, Friday] is written as [1, 5] and
            // read back the same way.
            builder.Entity<Promotion>().OwnsOne(p => p.ValidityPeriod, vpBuilder =>
            {
                vpBuilder.Property(v => v.DaysOfWeek)
                    .HasConversion(
                        forms => forms.Select(f => (byte)f).ToArray(),  // to byte[]
                        forms => forms.Select(f => (DayOfWeek)f).ToArray() // from byte[]
                    );
            });
            // Each benefit is an owned row with its own Id key. The nested parameter blocks (bonus
            // payment, discount, bonus charge, fixed price) are owned by the benefit, and
            // conditions are an owned collection of the benefit.
            builder.Entity<Promotion>()
                .OwnsMany(p => p.Benefits, b =>
                {
                    b.HasKey(e => e.Id);

                    b.OwnsOne(ben => ben.AllowBonusPaymentParams, abp =>
                    {
                        // Deleting a bonus type cascades to the owned bonus-payment parameters
                        // that reference it.
                        abp.HasOne(p => p.BonusType).WithMany().OnDelete(DeleteBehavior.Cascade);
                    });
                    b.OwnsOne(ben => ben.Discount);
                    b.OwnsOne(ben => ben.ChargeBonus,
                        cb =>
                        {
                            // Activation and Expiration each own their own Period, so the two
                            // periods are stored separately under the charge-bonus block.
                            cb.OwnsOne(chb => chb.Activation,
                                a =>
                                {
                                    a.OwnsOne(ac => ac.Period);
                                });
                            cb.OwnsOne(chb => chb.Expiration,
                                a =>
                                {
                                    a.OwnsOne(ac => ac.Period);
                                });
                            cb.OwnsOne(chb => chb.ConstCharge);
                            cb.OwnsOne(chb => chb.PercentCharge);
                            // As with bonus payment, removing the referenced bonus type deletes
                            // the charge-bonus parameters that point at it.
                            cb.HasOne(p => p.BonusType).WithMany().OnDelete(DeleteBehavior.Cascade);
                        });
                    b.OwnsOne(ben => ben.FixedPrice);
                    b.OwnsMany(ben => ben.Conditions, c =>
                    {
                        c.HasKey(e => e.Id);
                    });
                });
            builder.Entity<Promotion>()
                .OwnsMany(p => p.ShopSegments, s =>
                {
                    // The link row uses a shadow PromotionId plus the segment id as its key, so a
                    // segment can be attached to a promotion only once.
                    s.HasKey("PromotionId", nameof(ShopSegmentInPromotion.ShopSegmentId));
                });
            builder.Entity<Promotion>()
                .OwnsMany(p => p.Shops, s =>
                {
                    s.HasKey("PromotionId", nameof(ShopInPromotion.ShopId));
                    // Deleting a shop removes its links to promotions.
                    s.HasOne(p => p.Shop).WithMany().OnDelete(DeleteBehavior.Cascade);
                });
            builder.Entity<Promotion>()
                .OwnsMany(p => p.ContactSegments, s =>
                {
                    s.HasKey("PromotionId", nameof(ContactSegmentInPromotion.ContactSegmentId));
                });
            // Payment forms and delivery methods are stored as byte arrays holding the enum
            // values, in the same way as DaysOfWeek above.
            builder.Entity<Promotion>().Property(b => b.PaymentForms)
                    .HasConversion(
                        forms => forms.Select(f => (byte)f).ToArray(),  // to byte[]
                        forms => forms.Select(f => (PaymentForm)f).ToArray() // from byte[]
                    );
            builder.Entity<Promotion>().Property(b => b.DeliveryMethods)
                    .HasConversion(
                        methods => methods.Select(f => (byte)f).ToArray(),  // to byte[]
                        methods => methods.Select(f => (DeliveryMethod)f).ToArray() // from byte[]
                    );

            // Payments and purchase products are owned rows with an Id key. They are configured
            // again further down with a composite PurchaseId plus Id key.
            builder.Entity<Purchase>()
                .OwnsMany(p => p.Payments, payment =>
                {
                    payment.HasKey(e => e.Id);
                    payment.HasOne(p => p.BonusType).WithMany().OnDelete(DeleteBehavior.Cascade);
                });
            builder.Entity<Purchase>()
                .OwnsMany(p => p.Products, product =>
                {
                    product.HasKey(e => e.Id);
                    // These product members are not mapped, so they exist only in memory and are
                    // lost when a purchase is read back from the database.
                    product.Ignore(e => e.Discounts);
                    product.Ignore(e => e.MinPrice);
                    product.Ignore(e => e.CustomFields);
                });
            builder.Entity<Purchase>()
                .OwnsMany(p => p.PromoCodes, s =>
                {
                    // A promo code can be linked to a given purchase only once, because the key is
                    // the shadow PurchaseId plus PromoCodeId.
                    s.HasKey("PurchaseId", nameof(PromoCodeInPurchase.PromoCodeId));
                });
            // CustomFields is stored as jsonb using default serializer options. Read back as
            // Dictionary<string, object>, its values come out as JsonElement rather than their
            // original CLR types.
            builder.Entity<Purchase>()
                .Property(p => p.CustomFields)
                .HasColumnType("jsonb")
                .HasConversion(
                    v => JsonSerializer.Serialize(v, (JsonSerializerOptions)null),
                    v => JsonSerializer.Deserialize<Dictionary<string, object>>(v, (JsonSerializerOptions)null)!);

            // Refund numbers are required and unique, so a second refund with the same number
            // fails on save.
            builder.Entity<Refund>().Property(e => e.Number).IsRequired(true);
            builder.Entity<Refund>().Property(e => e.Date).IsRequired(true);
            builder.Entity<Refund>().HasIndex(e => e.Number).IsUnique(true);
            builder.Entity<Refund>()
                .OwnsMany(p => p.Products, product =>
                {
                    product.HasKey(e => e.Id);
                });

            // Seeds the default brand under the Id from Application.Constants. Its message
            // templates contain [#Code#] and [#DateTime#] placeholders.
            builder.Entity<Brand>().HasData(
                new Brand(
                    Application.Constants.DefaultBrand.Id,
                    "default",
                    "Talneren",
                    "Скажите продавцу код [#Code#]! Покупка в магазине [#DateTime#]",
                    false,
                    "TALNEREN",
                    "Код подтверждения операции: [#Code#]."));

            // A pool can be linked to a given promotion only once. The owner key is spelled out
            // again further down.
            builder.Entity<Promotion>()
                    .OwnsMany(p => p.PromoCodePools, s =>
                    {
                        s.HasKey("PromotionId", nameof(PromoCodePoolInPromotion.PoolId));
                    });


            // Segment membership tables use the pair of ids as their key, so a contact or product
            // can be in a given segment only once.
            builder.Entity<ContactInSegment>().HasKey(nameof(Core.DB.Model.ContactInSegment.ContactId), nameof(Core.DB.Model.ContactInSegment.SegmentId));

            builder.Entity<ProductInSegment>().HasKey(nameof(Core.DB.Model.ProductInSegment.ProductId), nameof(Core.DB.Model.ProductInSegment.SegmentId));
            // The composite key starts with ProductId, so this extra index serves lookups by
            // SegmentId alone.
            builder.Entity<ProductInSegment>().HasIndex(e => e.SegmentId);

            builder.Entity<PriceList>().Property(e => e.Name).IsRequired(true);

            // A product has at most one price per price list.
            builder.Entity<ProductPrice>().HasKey(nameof(Core.DB.Model.ProductPrice.ProductId), nameof(Core.DB.Model.ProductPrice.PriceListId));


            // These cascades mean that deleting a contact also deletes its purchases, bonus
            // charges, bonus expenses, cards and promo codes.
            builder.Entity<Purchase>().HasOne(p => p.Contact).WithMany().OnDelete(DeleteBehavior.Cascade);
            builder.Entity<BonusCharge>().HasOne(p => p.Contact).WithMany().OnDelete(DeleteBehavior.Cascade);
            builder.Entity<BonusExpense>().HasOne(p => p.Contact).WithMany().OnDelete(DeleteBehavior.Cascade);
            builder.Entity<Card>().HasOne(p => p.Contact).WithMany().OnDelete(DeleteBehavior.Cascade);
            builder.Entity<PromoCode>().HasOne(p => p.Contact).WithMany().OnDelete(DeleteBehavior.Cascade);

            // Deleting a purchase removes the bonus charges, bonus expenses and refunds tied to
            // it.
            builder.Entity<BonusCharge>().HasOne(p => p.Purchase).WithMany().OnDelete(DeleteBehavior.Cascade);
            builder.Entity<BonusExpense>().HasOne(p => p.Purchase).WithMany().OnDelete(DeleteBehavior.Cascade);
            builder.Entity<Refund>().HasOne(p => p.Purchase).WithMany().OnDelete(DeleteBehavior.Cascade);

            builder.Entity<BonusCharge>().HasOne(p => p.Type).WithMany().OnDelete(DeleteBehavior.Cascade);
            builder.Entity<BonusExpense>().HasOne(p => p.Type).WithMany().OnDelete(DeleteBehavior.Cascade);
            builder.Entity<Purchase>().HasOne(p => p.Shop).WithMany().OnDelete(DeleteBehavior.Cascade);
            builder.Entity<Refund>().HasOne(p => p.Shop).WithMany().OnDelete(DeleteBehavior.Cascade);

            // Phone, email and external id are indexed for lookup but not unique, so several
            // contacts may share a value.
            builder.Entity<Contact>().HasIndex(e => e.Phone);
            builder.Entity<Contact>().HasIndex(e => e.Email);
            builder.Entity<Contact>().HasIndex(e => e.ExternalId);
            builder.Entity<Contact>().OwnsOne(p => p.Name);
            builder.Entity<Contact>().OwnsOne(p => p.Address);
            // Subscriptions are keyed by ContactId plus Id within the owner. Restrict stops a
            // subscription type from being deleted while any subscription still refers to it.
            builder.Entity<Contact>()
                .OwnsMany(p => p.Subscriptions, b =>
                {
                    b.WithOwner().HasForeignKey("ContactId");
                    b.HasKey("ContactId", nameof(Subscription.Id));
                    b.HasOne(s => s.Type).WithMany().OnDelete(DeleteBehavior.Restrict);
                });
            // Contact custom fields use the same jsonb round trip as purchase custom fields.
            builder.Entity<Contact>().Property(p => p.CustomFields)
                .HasColumnType("jsonb")
                .HasConversion(
                v => JsonSerializer.Serialize(v, (JsonSerializerOptions)null),
                v => JsonSerializer.Deserialize<Dictionary<string, object>>(v, (JsonSerializerOptions)null)!);

            // Adds the explicit ContactId foreign key to the external-id table configured earlier.
            // The key stays Name plus Value.
            builder.Entity<Contact>()
                .OwnsMany(c => c.ExternalIds, e =>
                {
                    e.ToTable("Contact_ExternalIds");
                    e.WithOwner().HasForeignKey("ContactId");
                    e.HasKey(nameof(Core.DB.Model.ExternalId.Name), nameof(Core.DB.Model.ExternalId.Value));
                });

            // Subscription types have unique codes. The seeds use fixed Ids, which later code and
            // migrations can rely on as stable.
            builder.Entity<SubscriptionType>().HasIndex(e => e.Code).IsUnique(true);
            builder.Entity<SubscriptionType>().Property(e => e.Code).IsRequired(true);
            builder.Entity<SubscriptionType>().HasData(new SubscriptionType(Application.Constants.DefaultSubscriptionType.Id, "Info"));
            builder.Entity<SubscriptionType>().HasData(new SubscriptionType(new Guid("977B988A-9E3D-47DA-B818-6B5E5DAE0281"), "News"));
            builder.Entity<SubscriptionType>().HasData(new SubscriptionType(new Guid("2909D41F-2797-4C45-9F3F-9835EB88E515"), "Focus"));
            builder.Entity<SubscriptionType>().HasData(new SubscriptionType(new Guid("2D6AD0AE-0BEC-45EE-99B5-BABD534DA747"), "Invitation"));
            builder.Entity<SubscriptionType>().HasData(new SubscriptionType(new Guid("6C002E5F-7A13-44FE-ABA0-BE39FDF63351"), "Promo"));
            builder.Entity<SubscriptionType>().HasData(new SubscriptionType(new Guid("939D089B-0243-4F3E-8D05-7829A67DFCF0"), "Trigger"));
            builder.Entity<SubscriptionType>().HasData(new SubscriptionType(new Guid("FAF9517F-ABCE-45B5-88E9-D7DA928BE616"), "Service"));

            // Unsubscribe reasons are seeded under fixed Ids with unique codes.
            builder.Entity<UnsubscribeReason>().HasIndex(e => e.Code).IsUnique(true);
            builder.Entity<UnsubscribeReason>().Property(e => e.Code).IsRequired(true);
            builder.Entity<UnsubscribeReason>().HasData(new UnsubscribeReason(new Guid("D086C650-F6F7-4680-8DDD-014BF9EBBBDE"), "Spam"));
            builder.Entity<UnsubscribeReason>().HasData(new UnsubscribeReason(new Guid("CF81B86F-8A8E-4C70-8C09-7CA484E6C000"), "TooOften"));
            builder.Entity<UnsubscribeReason>().HasData(new UnsubscribeReason(new Guid("2A0DBF6D-70D8-4103-B04E-FEAC622BB8F4"), "NotInterested"));
            builder.Entity<UnsubscribeReason>().HasData(new UnsubscribeReason(new Guid("4B02CC87-8CDB-464A-BCA4-F592FD003039"), "OnlyOnePromo"));
            builder.Entity<UnsubscribeReason>().HasData(new UnsubscribeReason(new Guid("3CE227DF-D871-4BF7-991C-09B54B0E30B7"), "InappropriateContent"));
            builder.Entity<UnsubscribeReason>().HasData(new UnsubscribeReason(new Guid("EFED7FE2-644D-4B5B-BFCF-335D2DF88CEC"), "SeekInformationMyself"));
            builder.Entity<UnsubscribeReason>().HasData(new UnsubscribeReason(new Guid("CF765F93-AE6F-40F6-977B-BED6282F1F5E"), "OtherSources"));

            builder.Entity<Product>().Property(e => e.Name).IsRequired(true);
            builder.Entity<Product>().HasIndex(e => e.Code).IsUnique(true);
            builder.Entity<Product>().Property(e => e.Code).IsRequired(true);
            // A purchase must have an external id and a date. The external id is indexed but not
            // unique, so repeats are not rejected by the database.
            builder.Entity<Purchase>().Property(e => e.ExternalId).IsRequired(true);
            builder.Entity<Purchase>().HasIndex(e => e.ExternalId);
            builder.Entity<Purchase>().Property(e => e.Date).IsRequired(true);
            // Gives payments a composite key of PurchaseId plus Id, so payment Ids need to be
            // unique only within one purchase.
            builder.Entity<Purchase>()
                .OwnsMany(p => p.Payments, payment =>
                {
                    payment.WithOwner().HasForeignKey("PurchaseId");
                    payment.HasKey("PurchaseId", nameof(Payment.Id));
                    payment.HasOne(p => p.BonusType).WithMany().OnDelete(DeleteBehavior.Cascade);
                });
            // Purchase products follow the same composite-key rule as payments.
            builder.Entity<Purchase>()
                .OwnsMany(p => p.Products, product =>
                {
                    product.WithOwner().HasForeignKey("PurchaseId");
                    product.HasKey("PurchaseId", nameof(PurchaseProduct.Id));

                });
            builder.Entity<BonusType>().HasIndex(e => e.Code).IsUnique(true);
            builder.Entity<BonusType>().Property(e => e.Code).IsRequired(true);
            // Seeds the default bonus type, code "main", under the Id from Application.Constants.
            builder.Entity<BonusType>().HasData(new BonusType(Application.Constants.DefaultBonusType.Id, "main", false));
            // A bonus charge needs an amount and a start and finish date. Expenses need an amount
            // and a date, and the date is indexed for range queries.
            builder.Entity<BonusCharge>().Property(e => e.Amount).IsRequired(true);
            builder.Entity<BonusCharge>().Property(e => e.StartDate).IsRequired(true);
            builder.Entity<BonusCharge>().Property(e => e.FinishDate).IsRequired(true);
            builder.Entity<BonusExpense>().Property(e => e.Amount).IsRequired(true);
            builder.Entity<BonusExpense>().Property(e => e.Date).IsRequired(true);
            builder.Entity<BonusExpense>().HasIndex(e => e.Date);

            // Promo codes are indexed by code but not unique, so the same code text can exist more
            // than once.
            builder.Entity<PromoCode>().HasIndex(e => e.Code);
            builder.Entity<PromoCode>().Property(e => e.Code).IsRequired(true);
            builder.Entity<Promotion>()
                .OwnsMany(p => p.PromoCodePools, s =>
                {
                    s.WithOwner().HasForeignKey("PromotionId");
                    s.HasKey("PromotionId", nameof(PromoCodePoolInPromotion.PoolId));
                });

            builder.Entity<Promotion>().Property(p => p.Name).IsRequired(true);
            builder.Entity<Shop>().Property(e => e.Name).IsRequired(true);
            builder.Entity<Shop>().HasIndex(e => e.Code).IsUnique(true);
            builder.Entity<Shop>().Property(e => e.Code).IsRequired(true);
            // Seeds one shop with a fixed Id, code and name.
            builder.Entity<Shop>().HasData(new Shop(new Guid("35efc3f1-eeca-43f6-afd1-811d7ea5dea1"),
                                                     "cardsmobile",
                                                     "Кошелёк - Мобильное приложение "));
            builder.Entity<Brand>().HasIndex(e => e.Code).IsUnique(true);
            builder.Entity<Brand>().Property(e => e.Code).IsRequired(true);
            // The phone blacklist requires a phone value and is seeded with fixed entries stored
            // as digit strings.
            builder.Entity<BlackListItemPhone>().Property(e => e.Phone).IsRequired(true);

            builder.Entity<BlackListItemPhone>().HasData(new BlackListItemPhone(new Guid("3A24AC40-93FC-4E8A-B33D-A34D8C942735"), "70000000000"));
            builder.Entity<BlackListItemPhone>().HasData(new BlackListItemPhone(new Guid("06E088C6-AAF2-4EB2-A078-F67512659D30"), "71111111111"));
            builder.Entity<BlackListItemPhone>().HasData(new BlackListItemPhone(new Guid("1D8754CC-0683-43B1-8F80-122C5A5C2867"), "71234567890"));
            builder.Entity<BlackListItemPhone>().HasData(new BlackListItemPhone(new Guid("0ADEEE34-12C7-4160-87B7-CA4FBE34D8C5"), "72222222222"));
            builder.Entity<BlackListItemPhone>().HasData(new BlackListItemPhone(new Guid("A5A38EB6-FD8D-4884-873D-392A21890E76"), "72222224545"));
            builder.Entity<BlackListItemPhone>().HasData(new BlackListItemPhone(new Guid("74460467-F961-4842-B990-BA4E84CD408D"), "73333333333"));
            builder.Entity<BlackListItemPhone>().HasData(new BlackListItemPhone(new Guid("FAD8C7D5-21C2-40DF-8D67-4A0946B506BB"), "74444444444"));
            builder.Entity<BlackListItemPhone>().HasData(new BlackListItemPhone(new Guid("E2C7F82C-73FB-4F3E-BF2F-A97E1E882FFA"), "75346456456"));
            builder.Entity<BlackListItemPhone>().HasData(new BlackListItemPhone(new Guid("8545C66A-283D-408B-AEB0-526770EDB88A"), "75555555555"));
            builder.Entity<BlackListItemPhone>().HasData(new BlackListItemPhone(new Guid("975915D9-7670-44BC-B283-693702A98E8B"), "76666666666"));
            builder.Entity<BlackListItemPhone>().HasData(new BlackListItemPhone(new Guid("70B067C6-D79C-45B4-8577-ABE39999ED7C"), "77777777777"));
            builder.Entity<BlackListItemPhone>().HasData(new BlackListItemPhone(new Guid("0D562A66-3E80-4738-812E-343FE068416C"), "77908456896"));
            builder.Entity<BlackListItemPhone>().HasData(new BlackListItemPhone(new Guid("F3586923-F1F7-412C-A9BE-A613517AF28A"), "78888888888"));
            builder.Entity<BlackListItemPhone>().HasData(new BlackListItemPhone(new Guid("DC462947-5D9E-4897-8DD2-33300A4EDC05"), "79000010000"));
            builder.Entity<BlackListItemPhone>().HasData(new BlackListItemPhone(new Guid("EA20D8CF-A979-43FE-84D6-668AAECAC3DF"), "79111111111"));
            builder.Entity<BlackListItemPhone>().HasData(new BlackListItemPhone(new Guid("4B7D29EA-0507-4A4D-B733-855DDDA825AE"), "79123456789"));
            builder.Entity<BlackListItemPhone>().HasData(new BlackListItemPhone(new Guid("42340B25-5504-4DAB-86DA-09BD122FE66C"), "79151234567"));
            builder.Entity<BlackListItemPhone>().HasData(new BlackListItemPhone(new Guid("DB1DADB5-B60C-40B9-A903-B268D565EB90"), "79222222222"));
            builder.Entity<BlackListItemPhone>().HasData(new BlackListItemPhone(new Guid("909E61E1-0571-4A0A-9747-5224FEA15632"), "79333333333"));
            builder.Entity<BlackListItemPhone>().HasData(new BlackListItemPhone(new Guid("5C7D45D9-2534-48BA-92B4-DD5525F6F0DE"), "79444444444"));
            builder.Entity<BlackListItemPhone>().HasData(new BlackListItemPhone(new Guid("86B9F404-3FE0-4FF8-9CEB-ABA689A179EB"), "79555555555"));
            builder.Entity<BlackListItemPhone>().HasData(new BlackListItemPhone(new Guid("644D540C-E932-4DD2-A21C-CFA8DD153AD5"), "79666666666"));
            builder.Entity<BlackListItemPhone>().HasData(new BlackListItemPhone(new Guid("2357A85A-D500-456D-8702-A2C598D2059B"), "79777777777"));
            builder.Entity<BlackListItemPhone>().HasData(new BlackListItemPhone(new Guid("337AE94C-89F7-4D4A-81E6-1A7FD8EE3D15"), "79880000000"));
            builder.Entity<BlackListItemPhone>().HasData(new BlackListItemPhone(new Guid("9D519145-10E7-46B2-BBE9-1BD43612EDB4"), "79888888888"));
            builder.Entity<BlackListItemPhone>().HasData(new BlackListItemPhone(new Guid("DEDE7C96-D851-4E29-A294-23887820DAF0"), "79995555555"));
            builder.Entity<BlackListItemPhone>().HasData(new BlackListItemPhone(new Guid("3E869719-9F30-4869-B613-71B207C9B5C2"), "79999999999"));
            builder.Entity<BlackListItemPhone>().HasData(new BlackListItemPhone(new Guid("25F9A46A-B3E8-4D14-88A9-DBC65EBCD7B5"), "78005553535"));
            builder.Entity<BlackListItemPhone>().HasData(new BlackListItemPhone(new Guid("AED051A4-36C5-4674-85BC-819E7D4DBCE4"), "78004453535"));

            #region Email BlackList
            // The email blacklist requires an email value. Seeded entries are stored exactly as
            // written, with mixed letter case kept.
            builder.Entity<BlackListItemEmail>().Property(e => e.Email).IsRequired(true);
            builder.Entity<BlackListItemEmail>().HasData(new BlackListItemEmail(new Guid("8DDAEC0E-546D-4E5F-880E-31B111B0CBE8"), "11111@mail.ru"));
            builder.Entity<BlackListItemEmail>().HasData(new BlackListItemEmail(new Guid("F020D181-A6A8-4AB9-9988-BF0D30FB078D"), "123@mail.ru"));
            builder.Entity<BlackListItemEmail>().HasData(new BlackListItemEmail(new Guid("6B6F7A1C-74BA-4F00-B61D-2027A2361CD6"), "1@1.RU"));
            builder.Entity<BlackListItemEmail>().HasData(new BlackListItemEmail(new Guid("64899090-B9CB-45C8-B81F-6A786B55C9DE"), "585@585mail.ru"));
            builder.Entity<BlackListItemEmail>().HasData(new BlackListItemEmail(new Guid("BA953338-734F-4410-8BF6-ED6610AB9DCA"), "1@mail.ru"));
            builder.Entity<BlackListItemEmail>().HasData(new BlackListItemEmail(new Guid("09C0FA5E-DF8B-43E3-9019-FEFA73DD1460"), "585@mail.ru"));
            builder.Entity<BlackListItemEmail>().HasData(new BlackListItemEmail(new Guid("65CCCBD2-3D74-472B-BF82-2FEE6C00C43F"), "0000@mail.ru"));
            builder.Entity<BlackListItemEmail>().HasData(new BlackListItemEmail(new Guid("EF81D7E7-9357-44F4-A104-9C98A7156637"), "12345@mail.ru"));
            builder.Entity<BlackListItemEmail>().HasData(new BlackListItemEmail(new Guid("CF1024F2-A725-43A2-B951-5A0DC1875A14"), "585gold@mail.ru"));
            builder.Entity<BlackListItemEmail>().HasData(new BlackListItemEmail(new Guid("6C7FCEE4-6974-4BCB-85CB-1BECBB6FC3B0"), "000@mail.ru"));
            builder.Entity<BlackListItemEmail>().HasData(new BlackListItemEmail(new Guid("590E47C4-F60E-4F6F-AF51-A6391B6B1FF3"), "demo@example.com"));
            builder.Entity<BlackListItemEmail>().HasData(new BlackListItemEmail(new Guid("3104D9D0-8430-4CA7-9F57-79C3650CE2EA"), "00@mail.ru"));
            builder.Entity<BlackListItemEmail>().HasData(new BlackListItemEmail(new Guid("A008E0C3-D11F-4518-AB38-33A84E946B81"), "net@net.ru"));
            builder.Entity<BlackListItemEmail>().HasData(new BlackListItemEmail(new Guid("9A8E56D0-862A-4B45-B3CD-86B0F70E95AA"), "123456@mail.ru"));
            builder.Entity<BlackListItemEmail>().HasData(new BlackListItemEmail(new Guid("B3F61904-B1D2-4233-9E79-F9250AB3F19D"), "m@il.ru"));
            builder.Entity<BlackListItemEmail>().HasData(new BlackListItemEmail(new Guid("8B0489BB-3E69-466D-9495-44320655A673"), "mail.@mail.ru"));
            builder.Entity<BlackListItemEmail>().HasData(new BlackListItemEmail(new Guid("B25328CC-A6E0-46BA-B37F-B3E27B2F479A"), "mail@mail.ru"));
            builder.Entity<BlackListItemEmail>().HasData(new BlackListItemEmail(new Guid("5BDE20C7-E8BE-47AD-82E6-BFEA53537734"), "mail@mail.mail"));
            builder.Entity<BlackListItemEmail>().HasData(new BlackListItemEmail(new Guid("9BD0457A-E710-4A62-AD00-3661A07218A4"), "mymail@mail.ru"));
            builder.Entity<BlackListItemEmail>().HasData(new BlackListItemEmail(new Guid("729F8362-C4BD-406F-A215-C65171C7C1EE"), "n@mail.ru"));
            builder.Entity<BlackListItemEmail>().HasData(new BlackListItemEmail(new Guid("F73AF24E-EBA1-42DD-8322-E42878F0F38F"), "1111@MAIL.RU"));
            builder.Entity<BlackListItemEmail>().HasData(new BlackListItemEmail(new Guid("B713F6D9-696D-4FD6-B315-4AA577D2450A"), "net@mail.ru"));
            builder.Entity<BlackListItemEmail>().HasData(new BlackListItemEmail(new Guid("A409D732-9332-4CDB-8AEB-570E7FBE7C6F"), "585@585.ru"));
            builder.Entity<BlackListItemEmail>().HasData(new BlackListItemEmail(new Guid("10C3C1B9-B68C-4199-A54A-2F4A502E380C"), "1@1.ru"));
            builder.Entity<BlackListItemEmail>().HasData(new BlackListItemEmail(new Guid("76EA225E-902B-4DF0-AD3A-0A02E1100F20"), "net@ya.ru"));
            builder.Entity<BlackListItemEmail>().HasData(new BlackListItemEmail(new Guid("10827FBF-C002-49DE-835A-6BCA2D54BF91"), "net@yandex.ru"));
            builder.Entity<BlackListItemEmail>().HasData(new BlackListItemEmail(new Guid("564E21E3-11E8-4879-B3E1-14E7B0D2486C"), "No@mail.ru"));
            builder.Entity<BlackListItemEmail>().HasData(new BlackListItemEmail(new Guid("7DF74881-9E42-4B8B-A228-321DA0E7F6FD"), "no@no.ru"));
            builder.Entity<BlackListItemEmail>().HasData(new BlackListItemEmail(new Guid("90922213-3DB7-4C48-9CCC-764C7D6B15B2"), "nomail@mail.ru"));
            builder.Entity<BlackListItemEmail>().HasData(new BlackListItemEmail(new Guid("C9600CD5-3B0A-47AC-A6E6-5197A0654ABD"), "nomail@nomail.com"));
            builder.Entity<BlackListItemEmail>().HasData(new BlackListItemEmail(new Guid("BC1FA7AB-D999-4ABC-9CF6-BE6B5119DC5D"), "nomail@nomail.ru"));
            builder.Entity<BlackListItemEmail>().HasData(new BlackListItemEmail(new Guid("38E4C8AE-BFE7-4ED2-A14E-77155A6ABF84"), "noname@solrevel.ru"));
            builder.Entity<BlackListItemEmail>().HasData(new BlackListItemEmail(new Guid("3FF49F78-6F75-494C-BB92-0928285A0B00"), "noname@mail.ru"));
            builder.Entity<BlackListItemEmail>().HasData(new BlackListItemEmail(new Guid("EE1D8DF0-7057-4245-A676-7149BC523C64"), "Nonnon@mail.ru"));
            builder.Entity<BlackListItemEmail>().HasData(new BlackListItemEmail(new Guid("B6EDF2F2-86C4-40BF-AC54-25D39BDC86F2"), "not@mail.ru"));
            builder.Entity<BlackListItemEmail>().HasData(new BlackListItemEmail(new Guid("61D7B794-B714-492B-961E-11A33AE4D9B0"), "not@real.email"));
            builder.Entity<BlackListItemEmail>().HasData(new BlackListItemEmail(new Guid("2CD3F900-CC3F-43B1-95C6-58729493444A"), "not@real.ru"));
            builder.Entity<BlackListItemEmail>().HasData(new BlackListItemEmail(new Guid("0B51602B-BE4F-4635-8849-CBF564CDA2F9"), "notreal@mail.ru"));
            builder.Entity<BlackListItemEmail>().HasData(new BlackListItemEmail(new Guid("42AC9981-079F-4780-B103-721B647231E0"), "pisem@net.ru"));
            builder.Entity<BlackListItemEmail>().HasData(new BlackListItemEmail(new Guid("DEABEE4A-A30C-413F-A284-3BD4E4533399"), "QWERT@mail.ru"));
            builder.Entity<BlackListItemEmail>().HasData(new BlackListItemEmail(new Guid("C9DB5866-8C3E-452B-827E-BD554D99829F"), "qwerty@mail.ru"));
            builder.Entity<BlackListItemEmail>().HasData(new BlackListItemEmail(new Guid("3D7D01C4-9A0E-4FFC-B1BD-388BACFFECB0"), "shop@reee.ru"));
            builder.Entity<BlackListItemEmail>().HasData(new BlackListItemEmail(new Guid("4468AB69-083D-4106-B32D-A72467D13254"), "unknown@site.ru"));
            builder.Entity<BlackListItemEmail>().HasData(new BlackListItemEmail(new Guid("D13BDE66-E9B9-49FE-A980-6B9A80D2B234"), "1@1"));
            builder.Entity<BlackListItemEmail>().HasData(new BlackListItemEmail(new Guid("0D73A9E4-9343-4611-8C60-3D0A9DB4D6CB"), "q@q"));
            builder.Entity<BlackListItemEmail>().HasData(new BlackListItemEmail(new Guid("C104422A-0515-4242-B984-B20DA47BC3CD"), "fale@fake.ru"));
            builder.Entity<BlackListItemEmail>().HasData(new BlackListItemEmail(new Guid("8340D726-AB36-4D3B-BC4D-E5B0F5B953DC"), "test@test.test"));
            #endregion

            // ItemSource has no DbSet but is added to the model here. It is seeded with the two
            // constant source Ids from Application.Constants.
            builder.Entity<ItemSource>()
                .HasData(
                    new ItemSource(Application.Constants.GetApiSource.Id, "api")
            );

            builder.Entity<ItemSource>()
                .HasData(new ItemSource(Application.Constants.GetCreatioSource.Id, "Creatio")
            );
            // Contact event types need a unique, required code.
            builder.Entity<ContactEventType>().HasIndex(e => e.Code).IsUnique();
            builder.Entity<ContactEventType>().Property(e => e.Code).IsRequired();

            // Event data uses the same jsonb dictionary conversion as the custom fields.
            builder.Entity<ContactEvent>()
                .Property(p => p.Data)
                .HasColumnType("jsonb")
                .HasConversion(
                    v => JsonSerializer.Serialize(v, (JsonSerializerOptions)null),
                    v => JsonSerializer.Deserialize<Dictionary<string, object>>(v, (JsonSerializerOptions)null)!);

            builder.Entity<BonusCharge>().HasOne(p => p.Contact).WithMany().OnDelete(DeleteBehavior.Cascade);
            builder.Entity<BonusExpense>().HasOne(p => p.Contact).WithMany().OnDelete(DeleteBehavior.Cascade);
            builder.Entity<Card>().HasOne(p => p.Contact).WithMany().OnDelete(DeleteBehavior.Cascade);
            builder.Entity<PromoCode>().HasOne(p => p.Contact).WithMany().OnDelete(DeleteBehavior.Cascade);
            // Deleting a contact or a shop also removes their contact events.
            builder.Entity<ContactEvent>().HasOne(p => p.Contact).WithMany().OnDelete(DeleteBehavior.Cascade);

            builder.Entity<BonusCharge>().HasOne(p => p.Purchase).WithMany().OnDelete(DeleteBehavior.Cascade);
            builder.Entity<BonusExpense>().HasOne(p => p.Purchase).WithMany().OnDelete(DeleteBehavior.Cascade);

            // Deleting a brand deletes its contacts, and through the contact cascades above also
            // their purchases, bonuses, cards, promo codes and events.
            builder.Entity<Contact>().HasOne(p => p.Brand).WithMany().OnDelete(DeleteBehavior.Cascade);
            builder.Entity<BonusCharge>().HasOne(p => p.Type).WithMany().OnDelete(DeleteBehavior.Cascade);
            builder.Entity<BonusExpense>().HasOne(p => p.Type).WithMany().OnDelete(DeleteBehavior.Cascade);
            // Deleting a shop keeps the contacts registered there and sets their RegistrationPlace
            // to null.
            builder.Entity<Contact>().HasOne(p => p.RegistrationPlace).WithMany().OnDelete(DeleteBehavior.SetNull);
            builder.Entity<ContactEvent>().HasOne(p => p.Shop).WithMany().OnDelete(DeleteBehavior.Cascade);

            //Add tables from modules
            AddModelFromModules(builder);

            // Runs after the module registration so that the name list holds both the module types
            // and the core BaseEntity types.
            AddExistsEntitiesToMapper();

        }

        /// <summary>
        /// Scans only the assembly that defines BaseEntity. It records the full and short name of
        /// each concrete subclass for the name-based methods, without adding anything to the model.
        /// </summary>
        private void AddExistsEntitiesToMapper()
        {
            var baseType = typeof(BaseEntity);
            var types = Assembly.GetAssembly(baseType)
                .GetTypes()
                .Where(x => x.GetTypeInfo().IsSubclassOf(baseType) &&
                            !x.GetTypeInfo().IsAbstract);

            foreach (var type in types)
            {
                EntityModulesNamespacesMapper.ModuleEntityTypes.Add((type.FullName, type.Name));
            }
        }

        /// <summary>
        /// Gathers every type defined in each configured module assembly. With no modules
        /// configured, nothing is added.
        /// </summary>
        private void AddModelFromModules(ModelBuilder modelBuilder)
        {
            var entitiesTypes = new List<Type>();

            foreach (var module in DBModulesConfiguration.Modules)
            {
                entitiesTypes.AddRange(module.Assembly.DefinedTypes.Select(t => t.AsType()));
            }

            RegisterEntities(modelBuilder, entitiesTypes);
            RegisterAddedColumns(modelBuilder, entitiesTypes);
        }

        /// <summary>
        /// Each concrete BaseEntity subclass from the modules becomes an entity type with EF
        /// conventions only, and its names are recorded so Query and the other name-based methods
        /// can reach it.
        /// </summary>
        private void RegisterEntities(ModelBuilder modelBuilder, IEnumerable<Type> typeToRegisters)
        {
            var baseType = typeof(BaseEntity);
            var types = typeToRegisters.Where(x => x.GetTypeInfo().IsSubclassOf(baseType) &&
                                                   !x.GetTypeInfo().IsAbstract);
            foreach (var type in types)
            {
                modelBuilder.Entity(type);
                EntityModulesNamespacesMapper.ModuleEntityTypes.Add((type.FullName, type.Name));
            }
        }

        /// <summary>
        /// A type marked with TableModifierAttribute does not become a table of its own. Each of
        /// its public properties is added as a column on the entity named by EntityClass. For
        /// example, a public int Level property adds an int column named "Level". If the target
        /// class has no such CLR property, the column becomes a shadow property, readable and
        /// writable only through GetEntityColumnValue and SetEntityColumnValue.
        /// </summary>
        private void RegisterAddedColumns(ModelBuilder modelBuilder, IEnumerable<Type> typeToRegisters)
        {
            var types = typeToRegisters.Where(x => x.GetTypeInfo().GetCustomAttribute<TableModifierAttribute>() != null &&
                                                  !x.GetTypeInfo().IsAbstract);
            foreach (var type in types)
            {
                var attribute = type.GetTypeInfo().GetCustomAttribute<TableModifierAttribute>();
                var attributeType = attribute.EntityClass;

                var modifiedType = modelBuilder.Entity(attributeType);
                var properties = type.GetProperties();
                foreach (var property in properties)
                {
                    modifiedType.Property(property.PropertyType, property.Name).HasColumnName(property.Name);
                }
            }
        }

        #endregion

        #region IStorage

        /// <summary>
        /// EnsureCreated builds the schema and seed rows only when the database does not exist yet.
        /// It does not run migrations and does not change an existing database, so later model
        /// changes, including module columns, are not applied by this call.
        /// </summary>
        public void ApplyMigrations()
        {
            Database.EnsureCreated();
        }

        #endregion

        #region IEventLog

        /// <summary>
        /// The event is only added to the change tracker. It is written by the next SaveChanges,
        /// together with the other pending changes, and is lost if that save never happens. From is
        /// overwritten with the configured sender name, and the body is serialized using the
        /// declared type T.
        /// </summary>
        public void SaveEvent<T>(string eventName, T @event) where T : IntegrationEvent
        {
            @event.From = EventLogOptions.SenderName;

            var serializedEvent = JsonSerializer.Serialize(@event);
            var eventItem = new EventLogItem
            {
                Type = eventName,
                Body = serializedEvent
            };

            EventLog.Add(eventItem);
        }

        /// <summary>
        /// Returns all stored events, oldest Id first. They are read without tracking, so changing
        /// the returned items changes nothing in the database; removal goes through DeleteEvent.
        /// </summary>
        public IList<EventLogItem> GetEvents()
        {
            var events = EventLog
                .AsNoTracking()
                .OrderBy(e => e.Id);

            return events.ToList();
        }

        public void DeleteEvent(long logItemId)
        {
            // The interpolated Id becomes a SQL parameter. The delete runs at once, outside the
            // change tracker and any pending SaveChanges, and an Id with no row simply affects
            // nothing. The quoted identifiers match the table and key names used by the model.
            Database.ExecuteSqlInterpolated($"DELETE FROM \"EventLog\" WHERE \"Id\"={logItemId}");
        }

        #endregion

        #region IUnitOfWork

        /// <summary>
        /// Получить таблицу по типу объекта. Функция для обобщённого хранилища
        /// </summary>
        /// <typeparam name="TEntity">Тип объекта таблицы</typeparam>
        /// <returns>Таблица</returns>
        public DbSet<TEntity> Get<TEntity>() where TEntity : class
        {
            // Returns the context's set for any mapped entity type, including module types
            // registered by type rather than by a DbSet property.
            return Set<TEntity>();
        }


        /// <summary>
        /// Maps a short class name to a queryable set. The first recorded pair whose short name
        /// matches wins, so two types with the same name in different namespaces resolve to the
        /// earlier one. The set is a typed DbSet of the entity, and the cast works through
        /// IQueryable covariance because every recorded type derives from BaseEntity. An unknown
        /// name or an unmapped type fails the lookup and is rethrown as a general exception
        /// carrying the original message and stack trace.
        /// </summary>
        public IQueryable<BaseEntity> Query(string tableName)
        {
            try
            {
                var table = EntityModulesNamespacesMapper.ModuleEntityTypes.FirstOrDefault(m => m.Item2 == tableName).Item1;
                var entityType = this.Model.FindEntityType(table).ClrType;
                return (IQueryable<BaseEntity>)((IDbSetCache)this).GetOrAddSet(this.GetDependencies().SetSource, entityType);
            }
            catch (Exception ex)
            {
                throw new Exception($"Could not find table with this name {ex.Message}, {ex.StackTrace}");
            }
        }

        /// <summary>
        /// Uses the same name resolution as Query, then calls the typed set's Add by reflection.
        /// value must be an instance of the resolved entity type. The entity is only tracked as
        /// added, and it gets its timestamps and default source when SaveChanges runs.
        /// </summary>
        public void Add(string tableName, object value)
        {
            try
            {
                var table = EntityModulesNamespacesMapper.ModuleEntityTypes.FirstOrDefault(m => m.Item2 == tableName).Item1;
                var entityType = this.Model.FindEntityType(table).ClrType;

                var set = ((IDbSetCache)this).GetOrAddSet(this.GetDependencies().SetSource, entityType);
                set.GetType().GetMethod("Add").Invoke(set, new object[] { value });

            }
            catch (Exception ex)
            {
                throw new Exception($"Error while adding record {ex.Message}, {ex.StackTrace}");
            }
        }
        /// <summary>
        /// Marks the entity for deletion through the typed set's Remove. The delete, and any
        /// cascades configured in the model, happen on the next SaveChanges.
        /// </summary>
        public void Delete(string tableName, object value)
        {
            try
            {
                var table = EntityModulesNamespacesMapper.ModuleEntityTypes.FirstOrDefault(m => m.Item2 == tableName).Item1;
                var entityType = this.Model.FindEntityType(table).ClrType;

                var set = ((IDbSetCache)this).GetOrAddSet(this.GetDependencies().SetSource, entityType);
                set.GetType().GetMethod("Remove").Invoke(set, new object[] { value });

            }
            catch (Exception ex)
            {
                throw new Exception($"Error while deleting record {ex.Message}, {ex.StackTrace}");
            }
        }
        /// <summary>
        /// Update marks the entity, and the graph reachable from it, as modified. SaveChanges then
        /// refreshes ModifiedOn and writes all of its columns.
        /// </summary>
        public void Update(string tableName, object value)
        {
            try
            {
                var table = EntityModulesNamespacesMapper.ModuleEntityTypes.FirstOrDefault(m => m.Item2 == tableName).Item1;
                var entityType = this.Model.FindEntityType(table).ClrType;

                var set = ((IDbSetCache)this).GetOrAddSet(this.GetDependencies().SetSource, entityType);
                set.GetType().GetMethod("Update").Invoke(set, new object[] { value });

            }
            catch (Exception ex)
            {
                throw new Exception($"Error while Updating record {ex.Message}, {ex.StackTrace}");
            }
        }

        /// <summary>
        /// Reads the tracked current value by property name. This includes shadow columns added
        /// through TableModifierAttribute that have no CLR property. A null entity or an empty name
        /// throws before the change tracker is touched.
        /// </summary>
        public object GetEntityColumnValue(object entity, string columnName)
        {
            if (entity != null
                && !string.IsNullOrEmpty(columnName)
                )
            {
                return Entry(entity).Property(columnName).CurrentValue;
            }
            else
                throw new Exception("Entity object or column name has not value");

        }

        /// <summary>
        /// Writes through the entry, so a tracked entity gets the property marked as modified and
        /// the next SaveChanges stores the value and stamps ModifiedOn. This is how module shadow
        /// columns are set.
        /// </summary>
        public void SetEntityColumnValue(object entity, string columnName, object value)
        {
            if (entity != null
                && !string.IsNullOrEmpty(columnName)
                )
            {
                Entry(entity).Property(columnName).CurrentValue = value;
            }
            else
                throw new Exception("Entity object or column name has not value");

        }
        #endregion
    }
}
