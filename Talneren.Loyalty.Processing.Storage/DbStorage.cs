/*
 * Maps the loyalty domain model onto Entity Framework Core and is the storage that the processing
 * code reads and writes through. OnModelCreating builds a fixed schema, then adds entity types and
 * extra shadow columns found in module assemblies, recording every entity's full and short type
 * name in a shared mapper. The string-keyed Query, Add, Update and Delete methods use that mapper
 * to reach module entities whose types are not known at compile time. SaveChanges stamps audit
 * fields, and SaveEvent only stages integration events in EventLog, so they are written in the
 * same save as the business changes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;
using System.Text.Json;
using Microsoft.Extensions.Options;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Internal;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using Talneren.Common;
using Talneren.Common.Events;
using Talneren.Loyalty.ModulesWorker.Attributes;
using Talneren.Loyalty.ModulesWorker.Attributes.DB;
using Talneren.Loyalty.Processing.Application;
using Talneren.Loyalty.Processing.Domain;
using Talneren.Loyalty.Processing.Domain.Benefits.AllowBonusPaymentBenefit;
using Talneren.Loyalty.Processing.Domain.Benefits.ChargeBonusBenefit;
using Talneren.Loyalty.Processing.Domain.Benefits.Conditions;
using Talneren.Loyalty.Processing.Domain.Benefits.DiscountBenefit;
using Talneren.Loyalty.Processing.Domain.Benefits.FixedPriceBenefit;
using Talneren.Loyalty.Processing.Domain.Model;

namespace Talneren.Loyalty.Processing.Storage
{
    public class DbStorage : DbContext, IStorage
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
        public DbSet<Brand> Brand { get; set; }
        public DbSet<ContactInSegment> ContactInSegment { get; set; }
        public DbSet<ProductInSegment> ProductInSegment { get; set; }
        public DbSet<PriceList> PriceList { get; set; }
        public DbSet<ProductPrice> ProductPrice { get; set; }
        
        public DbSet<EventLogItem> EventLog { get; set; }
        
        public DbSet<ReferralUsed> ReferralUsed { get; set; }
        public DbSet<ReferralProgram> ReferralProgram { get; set; }
        public DbSet<PromotionFrom> PromotionFrom { get; set; }
        public DbSet<PromotionTo> PromotionTo { get; set; }
        public DbSet<ReferralPromotionUsed> ReferralPromotionUsed { get; set; }

        /// <summary>
        /// Resolved once in the constructor; its SenderName is written into every event that
        /// SaveEvent stages.
        /// </summary>
        private EventLogOptions EventLogOptions { get; }

        public Guid WorkspaceId { get; set; }

        public DbStorage(DbContextOptions<DbStorage> options)
            : base(options)
        {
            // Looks up IOptions<EventLogOptions> in the service provider the context exposes; if
            // none is registered, the cast gives null and the sender name falls back to "loyalty".
            EventLogOptions = (((IInfrastructure<IServiceProvider>)this).Instance.GetService(typeof(IOptions<EventLogOptions>)) as IOptions<EventLogOptions>)?.Value
                ?? new EventLogOptions { SenderName = "loyalty" };
        }

        public override int SaveChanges()
        {
            // One timestamp is shared by every entry in this save, so rows added together get
            // identical CreatedOn and ModifiedOn values.
            var dateTime = DateTime.UtcNow;
            var addedEntries = ChangeTracker.Entries<BaseEntity>().Where(e => e.State == EntityState.Added);
            // Materialised before the loops; the added query stays lazy, which is harmless because
            // the loops change property values, not entry states.
            var modifiedEntries = ChangeTracker.Entries<BaseEntity>().Where(e => e.State == EntityState.Modified).ToList();

            foreach (var addedEntry in addedEntries)
            {
                addedEntry.Entity.CreatedOn = dateTime;
                addedEntry.Entity.ModifiedOn = dateTime;
                // A null ItemSource and Guid.Empty are both treated as unset, and either is
                // replaced by the API source id.
                if (!addedEntry.Entity.ItemSource.HasValue || addedEntry.Entity.ItemSource.Value == Guid.Empty)
                {
                    addedEntry.Entity.ItemSource = Constants.GetApiSource.Id;
                }
            }

            // Modified rows get only ModifiedOn, so CreatedOn keeps the value stamped when the row
            // was first added.
            foreach (var modifiedEntry in modifiedEntries)
            {
                modifiedEntry.Entity.ModifiedOn = dateTime;
            }
            return base.SaveChanges();
        }

        protected override void OnModelCreating(ModelBuilder builder)
        {
            base.OnModelCreating(builder);
            builder.Entity<Product>().HasIndex(e => e.Code).IsUnique();
            builder.Entity<Product>().Property(e => e.Code).IsRequired();

            builder.Entity<ProductSegment>().Property(e => e.Name).IsRequired();

            builder.Entity<Card>().HasIndex(e => e.Number).IsUnique();
            builder.Entity<Card>().Property(e => e.Number).IsRequired();

            builder.Entity<Shop>().Property(e => e.Name).IsRequired();
            builder.Entity<Shop>().HasIndex(e => e.Code).IsUnique();
            builder.Entity<Shop>().Property(e => e.Code).IsRequired();
            builder.Entity<ShopSegment>().Property(e => e.Name).IsRequired();
            builder.Entity<Brand>().HasIndex(e => e.Code).IsUnique();
            builder.Entity<Brand>().Property(e => e.Code).IsRequired();
            builder.Entity<Cashdesk>().HasIndex(e => e.Code).IsUnique();
            builder.Entity<Cashdesk>().Property(e => e.Code).IsRequired();
            builder.Entity<Contact>().HasIndex(e => e.Phone);
            builder.Entity<Contact>().OwnsOne(p => p.Name);
            builder.Entity<Contact>().OwnsMany(c => c.ExternalIds, e =>
            {
                e.ToTable("Contact_ExternalIds");
                e.HasKey(nameof(ExternalId.Name), nameof(ExternalId.Value));
            });
            builder.Entity<ContactSegment>().Property(e => e.Name).IsRequired();

            // On the in-memory provider ShopSegment.ShopIds is left out of the model, so that
            // property is not stored there.
            if (IsInMemory())
                builder.Entity<ShopSegment>(b => b.Ignore(e => e.ShopIds));

            builder.Entity<PromoGroup>().Property(p => p.Name).IsRequired();
            // Nodes is not mapped, so any group tree built in memory has to be rebuilt after
            // loading.
            builder.Entity<PromoGroup>().Ignore(p => p.Nodes);

            // The root group is seeded here, and the GroupId default below points at its Id, so a
            // promotion saved without a group refers to this row.
            builder.Entity<PromoGroup>().HasData(Domain.PromoGroup.Root);

            // Promotion
            builder.Entity<Promotion>().Property(p => p.Name).IsRequired();
            builder
                .Entity<Promotion>()
                .Property(p => p.GroupId)
                    .IsRequired()
                    .HasDefaultValue(Domain.PromoGroup.Root.Id);

            builder.Entity<Promotion>()
                .HasOne(p => p.Group)
                .WithMany(p => p.Promotions);

            // ValidityPeriod's columns are stored in the Promotion table, and DaysOfWeek is kept
            // as a byte array: Monday and Friday become {1, 5} and read back as the same two days.
            builder.Entity<Promotion>().OwnsOne(p => p.ValidityPeriod, vpBuilder => {
                vpBuilder
                    .Property(v => v.DaysOfWeek)
                        .HasConversion(
                            v => v.Select(f => (byte)f).ToArray(),
                            forms => forms.Select(f => (DayOfWeek)f).ToArray());
            });

            // Benefits get their own table keyed by benefit Id; each kind of benefit parameter
            // below is an owned object, so its values live on the benefit row.
            builder.Entity<Promotion>().OwnsMany(p => p.Benefits, b =>
            {
                b.HasKey(e => e.Id);

                b.OwnsOne(ben => ben.AllowBonusPaymentParams, abp => 
                { 
                    // Restrict means a bonus type still used by a benefit cannot be deleted until
                    // that benefit is gone.
                    abp.HasOne(p => p.BonusType).WithMany().OnDelete(DeleteBehavior.Restrict); 
                });

                b.OwnsOne(ben => ben.Discount);

                b.OwnsOne(ben => ben.ChargeBonus, cb =>
                {
                    // Activation and Expiration each own a Period, so every one of these values is
                    // stored on the benefit row.
                    cb.OwnsOne(chb => chb.Activation, a =>
                    {
                        a.OwnsOne(ac => ac.Period);
                    });
                    cb.OwnsOne(chb => chb.Expiration, a =>
                    {
                        a.OwnsOne(ac => ac.Period);
                    });
                    cb.OwnsOne(chb => chb.ConstCharge);
                    cb.OwnsOne(chb => chb.PercentCharge);
                    cb.HasOne(p => p.BonusType).WithMany().OnDelete(DeleteBehavior.Restrict);
                });
                b.OwnsOne(ben => ben.FixedPrice);
                
                // Conditions form a second level of owned collection, held in their own table with
                // their own Id key.
                b.OwnsMany(ben => ben.Conditions, c =>
                {
                    c.HasKey(e => e.Id);

                });

            });

            builder.Entity<Promotion>().OwnsMany(p => p.ShopSegments, s =>
            {
                // The key joins the shadow PromotionId with the segment id, so one promotion
                // cannot list the same shop segment twice; shops, contact segments and promo code
                // pools below follow the same pattern.
                s.HasKey("PromotionId", nameof(ShopSegmentInPromotion.ShopSegmentId));
            });

            builder.Entity<Promotion>().OwnsMany(p => p.Shops, s =>
            {
                s.HasKey("PromotionId", nameof(ShopInPromotion.ShopId));
                s.HasOne(p => p.Shop).WithMany().OnDelete(DeleteBehavior.Restrict);
            });

            builder.Entity<Promotion>().OwnsMany(p => p.ContactSegments, s =>
            {
                s.HasKey("PromotionId", nameof(ContactSegmentInPromotion.ContactSegmentId));
            });

            // Payment forms are kept as one byte per enum value, so the enum's numeric values must
            // stay stable or stored promotions will read back as different forms.
            builder.Entity<Promotion>().Property(b => b.PaymentForms)
                .HasConversion(
                    forms => forms.Select(f => (byte) f).ToArray(),
                    forms => forms.Select(f => (PaymentForm)f).ToArray());

            builder.Entity<Promotion>().Property(b => b.DeliveryMethods)
                .HasConversion(
                    methods => methods.Select(f => (byte)f).ToArray(),
                    methods => methods.Select(f => (DeliveryMethod)f).ToArray());

            builder.Entity<BonusType>()
                .HasIndex(e => e.Code).IsUnique();

            builder.Entity<BonusType>()
                .Property(e => e.Code).IsRequired();

            builder.Entity<BonusCharge>()
                .Property(e => e.Amount).IsRequired();

            builder.Entity<BonusCharge>()
                .Property(e => e.StartDate).IsRequired();

            builder.Entity<BonusCharge>()
                .Property(e => e.FinishDate).IsRequired();

            builder.Entity<BonusExpense>()
                .Property(e => e.Amount).IsRequired();

            builder.Entity<BonusExpense>()
                .Property(e => e.Date).IsRequired();

            builder.Entity<BonusExpense>()
                .HasIndex(e => e.Date);

            builder.Entity<Purchase>()
                .Property(e => e.ExternalId).IsRequired();

            builder.Entity<Purchase>()
                .HasIndex(e => e.ExternalId);

            builder.Entity<Purchase>()
                .Property(e => e.Date).IsRequired();

            // Payments are owned rows keyed by their own Id; the bonus type link is restricted, so
            // a bonus type used in a payment cannot be deleted.
            builder.Entity<Purchase>().OwnsMany(p => p.Payments, payment =>
            {
                payment.HasKey(e => e.Id);
                
                payment.HasOne(p => p.BonusType).WithMany().OnDelete(DeleteBehavior.Restrict);
            });

            builder.Entity<Purchase>()
                .OwnsMany(p => p.Products, product =>
                {
                    product.HasKey(e => e.Id);
                    // Discounts, MinPrice and CustomFields of purchase lines are not persisted, so
                    // they are empty or default after loading and must be worked out again if
                    // needed.
                    product.Ignore(e => e.Discounts);
                    product.Ignore(e => e.MinPrice);
                    product.Ignore(e => e.CustomFields);
                });

            builder.Entity<Purchase>().OwnsMany(p => p.PromoCodes, s =>
            {
                s.HasKey("PurchaseId", nameof(PromoCodeInPurchase.PromoCodeId));
            });

            // CustomFields is stored as JSON text in a jsonb column; on reading, System.Text.Json
            // gives JsonElement values in the dictionary, not the original CLR types.
            builder.Entity<Purchase>()
                .Property(p => p.CustomFields)
                .HasColumnType("jsonb")
                .HasConversion(
                v => JsonSerializer.Serialize(v, (JsonSerializerOptions)null),
                v => JsonSerializer.Deserialize<Dictionary<string, object>>(v, (JsonSerializerOptions)null));

            builder.Entity<Refund>()
                .Property(e => e.Number).IsRequired();

            builder.Entity<Refund>()
                .Property(e => e.Date).IsRequired();

            builder.Entity<Refund>()
                .HasIndex(e => e.Number).IsUnique();

            builder.Entity<Refund>()
                .OwnsMany(p => p.Products, product =>
                {
                    product.HasKey(e => e.Id);
                });

            // Seeds the default brand under a constant id, so code that refers to
            // Constants.DefaultBrand finds it in a freshly created database.
            builder.Entity<Brand>().HasData(
                new Brand(Constants.DefaultBrand.Id, "default", "Talneren",
                    "Скажите продавцу код [#Code#]! Покупка в магазине [#DateTime#]", false)
            );

            // This index is not unique, so the same promo code text may appear on more than one
            // row.
            builder.Entity<PromoCode>()
                .HasIndex(e => e.Code);

            builder.Entity<PromoCode>()
                .Property(e => e.Code).IsRequired();

            builder.Entity<Promotion>().OwnsMany(p => p.PromoCodePools, s =>
            {
                s.HasKey("PromotionId", nameof(PromoCodePoolInPromotion.PoolId));
            });

            // Seeds the default bonus type under a constant id, in the same way as the default
            // brand.
            builder.Entity<BonusType>().HasData(
                new BonusType(Constants.DefaultBonusType.Id, "main",false)
            );

            builder.Entity<ContactInSegment>().HasKey(nameof(Application.ContactInSegment.ContactId), nameof(Application.ContactInSegment.SegmentId));
            builder.Entity<ProductInSegment>().HasKey(nameof(Application.ProductInSegment.ProductId), nameof(Application.ProductInSegment.SegmentId));
            // The composite key begins with ProductId, so this extra index serves lookups that
            // start from a segment, such as listing its products.
            builder.Entity<ProductInSegment>().HasIndex(nameof(Application.ProductInSegment.SegmentId));
            builder.Entity<PriceList>().Property(e => e.Name).IsRequired();
            builder.Entity<ProductPrice>().HasKey(nameof(Application.ProductPrice.ProductId), nameof(Application.ProductPrice.PriceListId));


            // Every relation below uses Restrict: deleting a brand, shop, contact, purchase or
            // bonus type fails while a row still refers to it, instead of cascading.
            builder.Entity<Contact>().HasOne(p => p.Brand).WithMany().OnDelete(DeleteBehavior.Restrict);

            builder.Entity<Purchase>().HasOne(p => p.Shop).WithMany().OnDelete(DeleteBehavior.Restrict);

            builder.Entity<BonusCharge>().HasOne(p => p.Contact).WithMany().OnDelete(DeleteBehavior.Restrict);
            builder.Entity<BonusCharge>().HasOne(p => p.Purchase).WithMany().OnDelete(DeleteBehavior.Restrict);
            builder.Entity<BonusCharge>().HasOne(p => p.Type).WithMany().OnDelete(DeleteBehavior.Restrict);

            builder.Entity<BonusExpense>().HasOne(p => p.Contact).WithMany().OnDelete(DeleteBehavior.Restrict);
            builder.Entity<BonusExpense>().HasOne(p => p.Purchase).WithMany().OnDelete(DeleteBehavior.Restrict);
            builder.Entity<BonusExpense>().HasOne(p => p.Type).WithMany().OnDelete(DeleteBehavior.Restrict);

            builder.Entity<Purchase>().HasOne(p => p.Contact).WithMany().OnDelete(DeleteBehavior.Restrict);
            builder.Entity<Refund>().HasOne(p => p.Purchase).WithMany().OnDelete(DeleteBehavior.Restrict);
            builder.Entity<Refund>().HasOne(p => p.Shop).WithMany().OnDelete(DeleteBehavior.Restrict);
            builder.Entity<Card>().HasOne(p => p.Contact).WithMany().OnDelete(DeleteBehavior.Restrict);
            builder.Entity<PromoCode>().HasOne(p => p.Contact).WithMany().OnDelete(DeleteBehavior.Restrict);

            // Module entities must be added to the builder before the model is finalised; after
            // that the domain types are also entered in the name mapper used by the string-keyed
            // methods.
            AddModelFromModules(builder);
            AddExistsEntitiesToMapper();
        }

        /// <summary>
        /// Adds each concrete BaseEntity subclass from the domain assembly to the mapper as a (full
        /// name, short name) pair, so Query and the other string methods can find domain tables by
        /// short name too.
        /// </summary>
        private void AddExistsEntitiesToMapper()
        {
            var types = Assembly.GetAssembly(typeof(BaseEntity)).GetTypes().Where(x => x.GetTypeInfo().IsSubclassOf(typeof(BaseEntity)) && !x.GetTypeInfo().IsAbstract);
            foreach (var type in types)
            {
                EntityModulesNamespacesMapper.ModuleEntityTypes.Add((type.FullName, type.Name));
            }
        }

        /// <summary>
        /// Undoes pending changes in memory without touching the database: modified entries get
        /// their original values back, added ones stop being tracked, and deleted ones are kept as
        /// unchanged.
        /// </summary>
        public void Reset()
        {
            // The entries are copied into a list first because the loop changes states, which
            // changes what the tracker would enumerate.
            foreach (var entry in ChangeTracker.Entries().Where(x => x.State != EntityState.Unchanged).ToList())
                switch (entry.State)
                {
                    case EntityState.Modified:
                        entry.CurrentValues.SetValues(entry.OriginalValues);
                        entry.State = EntityState.Unchanged;
                        break;
                    case EntityState.Added:
                        entry.State = EntityState.Detached;
                        break;
                    case EntityState.Deleted:
                        // A deleted entry keeps its current values; only the pending delete is
                        // dropped.
                        entry.State = EntityState.Unchanged;
                        break;
                }
        }

        /// <summary>
        /// Stops tracking the given entity, so later changes to it are not saved and a fresh copy
        /// with the same key can be attached.
        /// </summary>
        public void Detach(object entity)
        {
            Entry(entity).State = EntityState.Detached;
        }

        protected bool IsInMemory()
        {
            // Compares with the provider name of the in-memory database package; OnModelCreating
            // uses this to change the model for that provider.
            return Database.ProviderName == "Microsoft.EntityFrameworkCore.InMemory";
        }


        /// <summary>
        /// Creates the database and schema from the current model when no database exists; a
        /// database that already exists is left as it is.
        /// </summary>
        public void ApplyMigrations()
        {
            Database.EnsureCreated();
        }

        /// <summary>
        /// Drops the whole database this context is bound to, along with all of its data.
        /// </summary>
        public void DeleteWorkspace()
        {
            Database.EnsureDeleted();
        }

        /// <summary>
        /// Stamps the sender name, serialises the event as JSON and adds it to EventLog; nothing is
        /// written until SaveChanges, so the event is stored in the same save as the other changes.
        /// </summary>
        public void SaveEvent<T>(string eventName, T @event) where T : IntegrationEvent
        {
            @event.From = EventLogOptions.SenderName;
            // Serialisation uses the static type T, so only the properties declared on T and its
            // base types go into the body.
            var eventText = JsonSerializer.Serialize(@event);
            
            EventLogItem logItem = new EventLogItem
            {
                Type = eventName,
                Body = eventText
            };
            EventLog.Add(logItem);
        }

        /// <summary>
        /// Reads every stored event in ascending Id order without tracking, so the returned items
        /// can be held or passed on without the context noticing changes to them.
        /// </summary>
        public IList<EventLogItem> GetEvents() 
            => EventLog
                .AsNoTracking()
                .OrderBy(e=>e.Id)
                .ToList();

        /// <summary>
        /// Runs the delete at once, outside the change tracker and SaveChanges; the id is passed as
        /// a SQL parameter, and a missing id removes no rows.
        /// </summary>
        public void DeleteEvent(long logItemId) 
            => Database.ExecuteSqlInterpolated($@"DELETE FROM ""EventLog"" WHERE ""Id""={logItemId}");

        /// <summary>
        /// Collects every type defined in each module assembly listed in DBModulesConfiguration,
        /// then registers their entities and their added columns.
        /// </summary>
        private void AddModelFromModules(ModelBuilder modelBuilder)
        {
            var typesToRegisters = new List<Type>();

            foreach (DbModuleInfo modelModule in DBModulesConfiguration.Modules)
            {
                typesToRegisters.AddRange(modelModule.Assembly.DefinedTypes.Select(t => t.AsType()));
            }

            RegisterEntities(modelBuilder, typesToRegisters);
            RegisterAddedColumns(modelBuilder, typesToRegisters);
        }

        private void RegisterEntities(ModelBuilder modelBuilder, IEnumerable<Type> typeToRegisters)
        {
            // Only concrete BaseEntity subclasses become entities, and each is also entered in the
            // mapper under its full and short names.
            foreach (var type in typeToRegisters.Where(x => x.GetTypeInfo().IsSubclassOf(typeof(BaseEntity)) && !x.GetTypeInfo().IsAbstract))
            {
                modelBuilder.Entity(type);
                EntityModulesNamespacesMapper.ModuleEntityTypes.Add((type.FullName, type.Name));
            }
        }

        /// <summary>
        /// Types marked with TableModifierAttribute are not tables of their own; every public
        /// property on such a type becomes a shadow property of the attribute's EntityClass. A
        /// modifier with an int property Level, for example, adds a column named Level to that
        /// entity's table.
        /// </summary>
        private void RegisterAddedColumns(ModelBuilder modelBuilder, IEnumerable<Type> typeToRegisters)
        {
            var modifierTypes = typeToRegisters.Where(x =>
                x.GetTypeInfo().GetCustomAttribute<TableModifierAttribute>() != null && !x.GetTypeInfo().IsAbstract);
            foreach (var type in modifierTypes)
            {
                var tableModifierAttribute = type.GetCustomAttribute<TableModifierAttribute>();
                var entityTypeToModify = tableModifierAttribute.EntityClass;
                var properties = type.GetProperties();
                foreach (var prop in properties)
                {
                    modelBuilder.Entity(entityTypeToModify)
                        .Property(prop.PropertyType, prop.Name)
                        .HasColumnName(prop.Name);
                }
            }
        }

        /// <summary>
        /// Gives typed access to any entity set in the model, including module entities that have
        /// no DbSet property here.
        /// </summary>
        public DbSet<TEntity> Get<TEntity>() where TEntity : class
        {
            return Set<TEntity>();
        }

        #region Query and modify generic modules entities

        /// <summary>
        /// Finds the mapper entry whose short name equals tableName, looks up the entity type by
        /// its full name, and returns the context's set for that type as
        /// IQueryable&lt;BaseEntity&gt;.
        /// </summary>
        public IQueryable<BaseEntity> Query(string tableName)
        {
            try
            {
                // With no matching name, FirstOrDefault returns a default tuple whose namespace is
                // null, so the next lookup throws and the catch below wraps the error.
                var entityNamespace = EntityModulesNamespacesMapper.ModuleEntityTypes.FirstOrDefault(m => m.EntityName == tableName).EntityNamespace;
                Type entityType = Model.FindEntityType(entityNamespace).ClrType;
                var collection = ((IDbSetCache)this).GetOrAddSet(((IDbContextDependencies)this).SetSource, entityType);
                // The cast relies on IQueryable covariance, so it works only when the mapped type
                // derives from BaseEntity.
                return (IQueryable<BaseEntity>)collection;
            }
            catch (Exception ex)
            {
                throw new Exception("Could not find table with this name " + ex.Message + ", " + ex.StackTrace);
            }
        }

        /// <summary>
        /// Resolves the set the same way as Query and calls its Add through reflection, so value
        /// must be an instance of that entity type; like the other changes it is saved only by
        /// SaveChanges.
        /// </summary>
        public void Add(string tableName, object value)
        {
            try
            {
                var entityNamespace = EntityModulesNamespacesMapper.ModuleEntityTypes.FirstOrDefault(m => m.EntityName == tableName).EntityNamespace;
                var entityType = Model.FindEntityType(entityNamespace).ClrType;
                var set = ((IDbSetCache)this).GetOrAddSet(((IDbContextDependencies)this).SetSource, entityType);
                set.GetType().GetMethod("Add").Invoke(set, new[] { value });
            }
            catch (Exception exception)
            {
                throw new Exception("Error while adding record " + exception.Message + ", " + exception.StackTrace);
            }
        }

        /// <summary>
        /// Marks value for deletion through the set's Remove method, found by reflection; the row
        /// goes only when SaveChanges runs.
        /// </summary>
        public void Delete(string tableName, object value)
        {
            try
            {
                var entityNamespace = EntityModulesNamespacesMapper.ModuleEntityTypes.FirstOrDefault(m => m.EntityName == tableName).EntityNamespace;
                var entityType = Model.FindEntityType(entityNamespace).ClrType;
                var set = ((IDbSetCache)this).GetOrAddSet(((IDbContextDependencies)this).SetSource, entityType);
                set.GetType().GetMethod("Remove").Invoke(set, new[] { value });
            }
            catch (Exception exception)
            {
                throw new Exception("Error while deleting record " + exception.Message + ", " + exception.StackTrace);
            }
        }

        /// <summary>
        /// Attaches value through the set's Update method, so all of its properties are marked
        /// modified and written on the next SaveChanges.
        /// </summary>
        public void Update(string tableName, object value)
        {
            try
            {
                var entityNamespace = EntityModulesNamespacesMapper.ModuleEntityTypes.FirstOrDefault(m => m.EntityName == tableName).EntityNamespace;
                var entityType = Model.FindEntityType(entityNamespace).ClrType;
                var set = ((IDbSetCache)this).GetOrAddSet(((IDbContextDependencies)this).SetSource, entityType);
                set.GetType().GetMethod("Update").Invoke(set, new[] { value });
            }
            catch (Exception exception)
            {
                throw new Exception("Error while Updating record " + exception.Message + ", " + exception.StackTrace);
            }
        }

        /// <summary>
        /// Reads any tracked property, including shadow columns added by table modifiers, which
        /// have no CLR property to read; an unknown column name makes EF Core throw.
        /// </summary>
        public object GetEntityColumnValue(object entity, string columnName)
        {
            if (entity != null && !string.IsNullOrEmpty(columnName))
            {
                return Entry(entity).Property(columnName).CurrentValue;
            }
            throw new Exception("Entity object or column name has not value");
        }

        /// <summary>
        /// Sets the current value of a property or shadow column; on a tracked entity this marks
        /// the property modified, so SaveChanges writes it.
        /// </summary>
        public void SetEntityColumnValue(object entity, string columnName, object value)
        {
            if (entity != null && !string.IsNullOrEmpty(columnName))
            {
                Entry(entity).Property(columnName).CurrentValue = value;
                return;
            }
            throw new Exception("Entity object or column name has not value");
        }

        #endregion
    }
}
