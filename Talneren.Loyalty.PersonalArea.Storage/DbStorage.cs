/*
 * Maps the personal-area domain onto a PostgreSQL database through Entity Framework Core and also
 * serves as the IStorage outbox. OnModelCreating declares the required columns, the unique and
 * plain indexes, the delete rules, the jsonb conversions and the owned tables, then seeds
 * reference rows. SaveEvent stages an integration event as an EventLog row that is written with
 * the caller's next SaveChanges. The publishing loop reads those rows through GetEvents in Id
 * order and removes each one with DeleteEvent after sending it. The schema comes from
 * EnsureCreated.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Metadata;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Options;
using Talneren.Common.Events;
using Talneren.Loyalty.PersonalArea.Application;
using Talneren.Loyalty.PersonalArea.Domain;
using Talneren.Loyalty.PersonalArea.Domain.ContactEvents;
using Talneren.Loyalty.PersonalArea.Domain.Subscriptions;

namespace Talneren.Loyalty.PersonalArea.Storage
{
    public class DbStorage : DbContext, IStorage
    {
        public DbSet<Contact> Contact { get; set; }
        public DbSet<Card> Card { get; set; }
        public DbSet<Purchase> Purchase { get; set; }
        public DbSet<BonusType> BonusType { get; set; }
        public DbSet<BonusCharge> BonusCharge { get; set; }
        public DbSet<BonusExpense> BonusExpense { get; set; }
        public DbSet<Promotion> Promotion { get; set; }
        public DbSet<PromoCode> PromoCode { get; set; }
        public DbSet<PromoCodePool> PromoCodePool { get; set; }
        public DbSet<Shop> Shop { get; set; }
        public DbSet<Product> Product { get; set; }
        public DbSet<BlackListItemPhone> PhoneBlackList { get; set; }
        public DbSet<BlackListItemEmail> EmailBlackList { get; set; }
        public DbSet<Brand> Brand { get; set; }
        public DbSet<SubscriptionType> SubscriptionType { get; set; }
        public DbSet<UnsubscribeReason> UnsubscribeReason { get; set; }
        public DbSet<ContactEvent> ContactEvent { get; set; }
        public DbSet<ContactEventType> ContactEventType { get; set; }

        /// <summary>
        /// The property name gives the table name "EventLog", which DeleteEvent's raw SQL spells
        /// out. Renaming this property therefore breaks that statement.
        /// </summary>
        public DbSet<EventLogItem> EventLog { get; set; }

        /// <summary>
        /// Read once per context instance. Only SenderName is used, and it is stamped onto every
        /// saved event.
        /// </summary>
        private EventLogOptions EventLogOptions { get; }

        public DbStorage(DbContextOptions<DbStorage> options)
            : base(options)
        {
            // Resolved through the context's service accessor when the context is built, so the
            // value stays fixed for this instance.
            EventLogOptions = ((IInfrastructure<IServiceProvider>)this).GetService<IOptions<EventLogOptions>>().Value;
        }

        protected override void OnModelCreating(ModelBuilder builder)
        {
            base.OnModelCreating(builder);

            // Inserting a second product with an existing Code fails. Code and Name are NOT NULL.
            builder.Entity<Product>().HasIndex(e => e.Code).IsUnique();
            builder.Entity<Product>().Property(e => e.Code).IsRequired();
            builder.Entity<Product>().Property(e => e.Name).IsRequired();

            // Card numbers are unique across all contacts, and deleting a contact deletes its
            // cards.
            builder.Entity<Card>().HasIndex(e => e.Number).IsUnique();
            builder.Entity<Card>().Property(e => e.Number).IsRequired();
            builder.Entity<Card>().HasOne(p => p.Contact).WithMany().OnDelete(DeleteBehavior.Cascade);

            builder.Entity<Shop>().Property(e => e.Name).IsRequired();
            builder.Entity<Shop>().HasIndex(e => e.Code).IsUnique();
            builder.Entity<Shop>().Property(e => e.Code).IsRequired();

            // The default brand uses the fixed Id and Code from Constants, so the seeded row keeps
            // the same key each time the model is built. The last argument is a template with a
            // [#Code#] placeholder.
            builder.Entity<Brand>().HasIndex(e => e.Code).IsUnique();
            builder.Entity<Brand>().Property(e => e.Code).IsRequired();
            builder.Entity<Brand>().HasData(
                new Brand(Constants.DefaultBrand.Id, Constants.DefaultBrand.Code, "TALNEREN", "Код подтверждения операции: [#Code#]."));

            builder.Entity<BonusType>().HasIndex(e => e.Code).IsUnique();
            builder.Entity<BonusType>().Property(e => e.Code).IsRequired();
            // Seeds the default bonus type with fixed keys, in the same way as the default brand.
            builder.Entity<BonusType>().HasData(new BonusType(Constants.DefaultBonusType.Id, Constants.DefaultBonusType.Code));

            // Charges are deleted with their contact, purchase or bonus type. Deleting one bonus
            // type therefore deletes every charge of that type.
            builder.Entity<BonusCharge>().HasOne(p => p.Contact).WithMany().OnDelete(DeleteBehavior.Cascade);
            builder.Entity<BonusCharge>().HasOne(p => p.Purchase).WithMany().OnDelete(DeleteBehavior.Cascade);
            builder.Entity<BonusCharge>().HasOne(p => p.Type).WithMany().OnDelete(DeleteBehavior.Cascade);

            // This is a non-unique index on Date. The delete rules match BonusCharge's.
            builder.Entity<BonusExpense>().HasIndex(e => e.Date);
            builder.Entity<BonusExpense>().HasOne(p => p.Contact).WithMany().OnDelete(DeleteBehavior.Cascade);
            builder.Entity<BonusExpense>().HasOne(p => p.Purchase).WithMany().OnDelete(DeleteBehavior.Cascade);
            builder.Entity<BonusExpense>().HasOne(p => p.Type).WithMany().OnDelete(DeleteBehavior.Cascade);

            // These indexes are not unique, so two contacts may share a phone, an email or an
            // external id.
            builder.Entity<Contact>().HasIndex(e => e.Phone);
            builder.Entity<Contact>().HasIndex(e => e.Email);
            builder.Entity<Contact>().HasIndex(e => e.ExternalId);
            // Name and Address are owned values stored as columns of the Contact table. Making the
            // navigations required makes EF create both objects even when all their columns are
            // null.
            builder.Entity<Contact>().OwnsOne(p => p.Name);
            builder.Entity<Contact>().OwnsOne(p => p.Address);
            builder.Entity<Contact>().Navigation(p => p.Name).IsRequired();
            builder.Entity<Contact>().Navigation(p => p.Address).IsRequired();
            // Deleting a brand deletes its contacts, and through them their cards, charges,
            // expenses, purchases, events and promo codes. Deleting the registration shop only
            // sets the contact's reference to null.
            builder.Entity<Contact>().HasOne(p => p.Brand).WithMany().OnDelete(DeleteBehavior.Cascade);
            builder.Entity<Contact>().HasOne(p => p.RegistrationPlace).WithMany().OnDelete(DeleteBehavior.SetNull);
            // Stored as jsonb using default System.Text.Json options. On reading, each dictionary
            // value comes back as a JsonElement rather than its original type: a stored 5 returns
            // as a JsonElement of kind Number.
            builder.Entity<Contact>().Property(p => p.CustomFields).HasColumnType("jsonb").HasConversion(
                v => JsonSerializer.Serialize(v, (JsonSerializerOptions)null),
                v => JsonSerializer.Deserialize<Dictionary<string, object>>(v, (JsonSerializerOptions)null));
            // External ids have their own table, keyed by (Name, Value) without ContactId. A pair
            // can therefore belong to only one contact: giving ("crm", "42") to a second contact
            // fails on save.
            builder.Entity<Contact>().OwnsMany(c => c.ExternalIds, e =>
            {
                e.ToTable("Contact_ExternalIds");
                e.WithOwner().HasForeignKey("ContactId");
                e.HasKey(nameof(ExternalId.Name), nameof(ExternalId.Value));
            });
            // Subscriptions are keyed per contact by (ContactId, Id). Restrict blocks deleting a
            // subscription type that any subscription still references.
            builder.Entity<Contact>().OwnsMany(p => p.Subscriptions, b =>
            {
                b.ToTable("Subscription");
                b.WithOwner().HasForeignKey("ContactId");
                b.HasKey("ContactId", nameof(Subscription.Id));
                b.HasOne(s => s.Type).WithMany().OnDelete(DeleteBehavior.Restrict);
            });

            // Event data uses the same jsonb conversion as CustomFields, so its values also read
            // back as JsonElement.
            builder.Entity<ContactEvent>().Property(p => p.Data).HasColumnType("jsonb").HasConversion(
                v => JsonSerializer.Serialize(v, (JsonSerializerOptions)null),
                v => JsonSerializer.Deserialize<Dictionary<string, object>>(v, (JsonSerializerOptions)null));
            // Deleting a contact or a shop deletes the events that point to it.
            builder.Entity<ContactEvent>().HasOne(p => p.Contact).WithMany().OnDelete(DeleteBehavior.Cascade);
            builder.Entity<ContactEvent>().HasOne(p => p.Shop).WithMany().OnDelete(DeleteBehavior.Cascade);
            builder.Entity<ContactEventType>().HasIndex(e => e.Code).IsUnique();
            builder.Entity<ContactEventType>().Property(e => e.Code).IsRequired();

            // Codes are indexed and required but not unique. Promo codes assigned to a contact are
            // deleted with that contact.
            builder.Entity<PromoCode>().HasIndex(e => e.Code);
            builder.Entity<PromoCode>().Property(e => e.Code).IsRequired();
            builder.Entity<PromoCode>().HasOne(p => p.Contact).WithMany().OnDelete(DeleteBehavior.Cascade);
            // IsReferral is not mapped, so it is never stored or loaded.
            builder.Entity<PromoCodePool>().Ignore(p => p.IsReferral);

            builder.Entity<Promotion>().Property(p => p.Name).IsRequired();
            // Pool membership has its own table keyed by (PromotionId, PoolId), so a pool can
            // appear at most once in a promotion.
            builder.Entity<Promotion>().OwnsMany(p => p.PromoCodePools, s =>
            {
                s.ToTable("PromoCodePoolInPromotion");
                s.WithOwner().HasForeignKey("PromotionId");
                s.HasKey("PromotionId", nameof(PromoCodePoolInPromotion.PoolId));
            });

            // ExternalId is required and indexed but not unique, so more than one purchase may
            // carry the same value.
            builder.Entity<Purchase>().Property(e => e.ExternalId).IsRequired();
            builder.Entity<Purchase>().HasIndex(e => e.ExternalId);
            builder.Entity<Purchase>().HasOne(p => p.Contact).WithMany().OnDelete(DeleteBehavior.Cascade);
            builder.Entity<Purchase>().HasOne(p => p.Shop).WithMany().OnDelete(DeleteBehavior.Cascade);
            // Payments and products are owned rows in their own tables, keyed by (PurchaseId, Id).
            // Their Ids need only be unique within one purchase, and the rows are deleted with the
            // purchase. A payment is also deleted with its bonus type.
            builder.Entity<Purchase>().OwnsMany(p => p.Payments, payment =>
            {
                payment.ToTable("Payment");
                payment.WithOwner().HasForeignKey("PurchaseId");
                payment.HasKey("PurchaseId", nameof(Payment.Id));
                payment.HasOne(p => p.BonusType).WithMany().OnDelete(DeleteBehavior.Cascade);
            });
            builder.Entity<Purchase>().OwnsMany(p => p.Products, product =>
            {
                product.ToTable("PurchaseProduct");
                product.WithOwner().HasForeignKey("PurchaseId");
                product.HasKey("PurchaseId", nameof(PurchaseProduct.Id));
            });

            // Subscription type and unsubscribe reason codes are unique. Blacklist values are
            // required but have no unique index, so the email seed below stores entries that
            // differ only in letter case as separate rows.
            builder.Entity<SubscriptionType>().HasIndex(e => e.Code).IsUnique();
            builder.Entity<SubscriptionType>().Property(e => e.Code).IsRequired();
            builder.Entity<UnsubscribeReason>().HasIndex(e => e.Code).IsUnique();
            builder.Entity<UnsubscribeReason>().Property(e => e.Code).IsRequired();
            builder.Entity<BlackListItemPhone>().Property(e => e.Phone).IsRequired();
            builder.Entity<BlackListItemEmail>().Property(e => e.Email).IsRequired();
            // HasData needs explicit keys, so each seeded row has a fixed Guid. These rows reach
            // the database when EnsureCreated builds the schema.
            builder.Entity<BlackListItemEmail>().HasData(
                new BlackListItemEmail(new Guid("8ddaec0e-546d-4e5f-880e-31b111b0cbe8"), "11111@mail.ru"),
                new BlackListItemEmail(new Guid("f020d181-a6a8-4ab9-9988-bf0d30fb078d"), "123@mail.ru"),
                new BlackListItemEmail(new Guid("6b6f7a1c-74ba-4f00-b61d-2027a2361cd6"), "1@1.RU"),
                new BlackListItemEmail(new Guid("64899090-b9cb-45c8-b81f-6a786b55c9de"), "585@585mail.ru"),
                new BlackListItemEmail(new Guid("ba953338-734f-4410-8bf6-ed6610ab9dca"), "1@mail.ru"),
                new BlackListItemEmail(new Guid("09c0fa5e-df8b-43e3-9019-fefa73dd1460"), "585@mail.ru"),
                new BlackListItemEmail(new Guid("65cccbd2-3d74-472b-bf82-2fee6c00c43f"), "0000@mail.ru"),
                new BlackListItemEmail(new Guid("ef81d7e7-9357-44f4-a104-9c98a7156637"), "12345@mail.ru"),
                new BlackListItemEmail(new Guid("cf1024f2-a725-43a2-b951-5a0dc1875a14"), "585gold@mail.ru"),
                new BlackListItemEmail(new Guid("6c7fcee4-6974-4bcb-85cb-1becbb6fc3b0"), "000@mail.ru"),
                new BlackListItemEmail(new Guid("590e47c4-f60e-4f6f-af51-a6391b6b1ff3"), "demo@example.com"),
                new BlackListItemEmail(new Guid("3104d9d0-8430-4ca7-9f57-79c3650ce2ea"), "00@mail.ru"),
                new BlackListItemEmail(new Guid("a008e0c3-d11f-4518-ab38-33a84e946b81"), "net@net.ru"),
                new BlackListItemEmail(new Guid("9a8e56d0-862a-4b45-b3cd-86b0f70e95aa"), "123456@mail.ru"),
                new BlackListItemEmail(new Guid("b3f61904-b1d2-4233-9e79-f9250ab3f19d"), "m@il.ru"),
                new BlackListItemEmail(new Guid("8b0489bb-3e69-466d-9495-44320655a673"), "mail.@mail.ru"),
                new BlackListItemEmail(new Guid("b25328cc-a6e0-46ba-b37f-b3e27b2f479a"), "mail@mail.ru"),
                new BlackListItemEmail(new Guid("5bde20c7-e8be-47ad-82e6-bfea53537734"), "mail@mail.mail"),
                new BlackListItemEmail(new Guid("9bd0457a-e710-4a62-ad00-3661a07218a4"), "mymail@mail.ru"),
                new BlackListItemEmail(new Guid("729f8362-c4bd-406f-a215-c65171c7c1ee"), "n@mail.ru"),
                new BlackListItemEmail(new Guid("f73af24e-eba1-42dd-8322-e42878f0f38f"), "1111@MAIL.RU"),
                new BlackListItemEmail(new Guid("b713f6d9-696d-4fd6-b315-4aa577d2450a"), "net@mail.ru"),
                new BlackListItemEmail(new Guid("a409d732-9332-4cdb-8aeb-570e7fbe7c6f"), "585@585.ru"),
                new BlackListItemEmail(new Guid("10c3c1b9-b68c-4199-a54a-2f4a502e380c"), "1@1.ru"),
                new BlackListItemEmail(new Guid("76ea225e-902b-4df0-ad3a-0a02e1100f20"), "net@ya.ru"),
                new BlackListItemEmail(new Guid("10827fbf-c002-49de-835a-6bca2d54bf91"), "net@yandex.ru"),
                new BlackListItemEmail(new Guid("564e21e3-11e8-4879-b3e1-14e7b0d2486c"), "No@mail.ru"),
                new BlackListItemEmail(new Guid("7df74881-9e42-4b8b-a228-321da0e7f6fd"), "no@no.ru"),
                new BlackListItemEmail(new Guid("90922213-3db7-4c48-9ccc-764c7d6b15b2"), "nomail@mail.ru"),
                new BlackListItemEmail(new Guid("c9600cd5-3b0a-47ac-a6e6-5197a0654abd"), "nomail@nomail.com"),
                new BlackListItemEmail(new Guid("bc1fa7ab-d999-4abc-9cf6-be6b5119dc5d"), "nomail@nomail.ru"),
                new BlackListItemEmail(new Guid("38e4c8ae-bfe7-4ed2-a14e-77155a6abf84"), "noname@market.example"),
                new BlackListItemEmail(new Guid("3ff49f78-6f75-494c-bb92-0928285a0b00"), "noname@mail.ru"),
                new BlackListItemEmail(new Guid("ee1d8df0-7057-4245-a676-7149bc523c64"), "Nonnon@mail.ru"),
                new BlackListItemEmail(new Guid("b6edf2f2-86c4-40bf-ac54-25d39bdc86f2"), "not@mail.ru"),
                new BlackListItemEmail(new Guid("61d7b794-b714-492b-961e-11a33ae4d9b0"), "not@real.email"),
                new BlackListItemEmail(new Guid("2cd3f900-cc3f-43b1-95c6-58729493444a"), "not@real.ru"),
                new BlackListItemEmail(new Guid("0b51602b-be4f-4635-8849-cbf564cda2f9"), "notreal@mail.ru"),
                new BlackListItemEmail(new Guid("42ac9981-079f-4780-b103-721b647231e0"), "pisem@net.ru"),
                new BlackListItemEmail(new Guid("deabee4a-a30c-413f-a284-3bd4e4533399"), "QWERT@mail.ru"),
                new BlackListItemEmail(new Guid("c9db5866-8c3e-452b-827e-bd554d99829f"), "qwerty@mail.ru"),
                new BlackListItemEmail(new Guid("3d7d01c4-9a0e-4ffc-b1bd-388bacffecb0"), "shop@reee.ru"),
                new BlackListItemEmail(new Guid("4468ab69-083d-4106-b32d-a72467d13254"), "unknown@site.ru"),
                new BlackListItemEmail(new Guid("d13bde66-e9b9-49fe-a980-6b9a80d2b234"), "1@1"),
                new BlackListItemEmail(new Guid("0d73a9e4-9343-4611-8c60-3d0a9db4d6cb"), "q@q"),
                new BlackListItemEmail(new Guid("c104422a-0515-4242-b984-b20da47bc3cd"), "fale@fake.ru"),
                new BlackListItemEmail(new Guid("8340d726-ab36-4d3b-bc4d-e5b0f5b953dc"), "test@test.test"));
            // Each seeded phone is eleven digits with no separators or plus sign.
            builder.Entity<BlackListItemPhone>().HasData(
                new BlackListItemPhone(new Guid("3a24ac40-93fc-4e8a-b33d-a34d8c942735"), "70000000000"),
                new BlackListItemPhone(new Guid("06e088c6-aaf2-4eb2-a078-f67512659d30"), "71111111111"),
                new BlackListItemPhone(new Guid("1d8754cc-0683-43b1-8f80-122c5a5c2867"), "71234567890"),
                new BlackListItemPhone(new Guid("0adeee34-12c7-4160-87b7-ca4fbe34d8c5"), "72222222222"),
                new BlackListItemPhone(new Guid("a5a38eb6-fd8d-4884-873d-392a21890e76"), "72222224545"),
                new BlackListItemPhone(new Guid("74460467-f961-4842-b990-ba4e84cd408d"), "73333333333"),
                new BlackListItemPhone(new Guid("fad8c7d5-21c2-40df-8d67-4a0946b506bb"), "74444444444"),
                new BlackListItemPhone(new Guid("e2c7f82c-73fb-4f3e-bf2f-a97e1e882ffa"), "75346456456"),
                new BlackListItemPhone(new Guid("8545c66a-283d-408b-aeb0-526770edb88a"), "75555555555"),
                new BlackListItemPhone(new Guid("975915d9-7670-44bc-b283-693702a98e8b"), "76666666666"),
                new BlackListItemPhone(new Guid("70b067c6-d79c-45b4-8577-abe39999ed7c"), "77777777777"),
                new BlackListItemPhone(new Guid("0d562a66-3e80-4738-812e-343fe068416c"), "77908456896"),
                new BlackListItemPhone(new Guid("f3586923-f1f7-412c-a9be-a613517af28a"), "78888888888"),
                new BlackListItemPhone(new Guid("dc462947-5d9e-4897-8dd2-33300a4edc05"), "79000010000"),
                new BlackListItemPhone(new Guid("ea20d8cf-a979-43fe-84d6-668aaecac3df"), "79111111111"),
                new BlackListItemPhone(new Guid("4b7d29ea-0507-4a4d-b733-855ddda825ae"), "79123456789"),
                new BlackListItemPhone(new Guid("42340b25-5504-4dab-86da-09bd122fe66c"), "79151234567"),
                new BlackListItemPhone(new Guid("db1dadb5-b60c-40b9-a903-b268d565eb90"), "79222222222"),
                new BlackListItemPhone(new Guid("909e61e1-0571-4a0a-9747-5224fea15632"), "79333333333"),
                new BlackListItemPhone(new Guid("5c7d45d9-2534-48ba-92b4-dd5525f6f0de"), "79444444444"),
                new BlackListItemPhone(new Guid("86b9f404-3fe0-4ff8-9ceb-aba689a179eb"), "79555555555"),
                new BlackListItemPhone(new Guid("644d540c-e932-4dd2-a21c-cfa8dd153ad5"), "79666666666"),
                new BlackListItemPhone(new Guid("2357a85a-d500-456d-8702-a2c598d2059b"), "79777777777"),
                new BlackListItemPhone(new Guid("337ae94c-89f7-4d4a-81e6-1a7fd8ee3d15"), "79880000000"),
                new BlackListItemPhone(new Guid("9d519145-10e7-46b2-bbe9-1bd43612edb4"), "79888888888"),
                new BlackListItemPhone(new Guid("dede7c96-d851-4e29-a294-23887820daf0"), "79995555555"),
                new BlackListItemPhone(new Guid("3e869719-9f30-4869-b613-71b207c9b5c2"), "79999999999"),
                new BlackListItemPhone(new Guid("25f9a46a-b3e8-4d14-88a9-dbc65ebcd7b5"), "78005553535"),
                new BlackListItemPhone(new Guid("aed051a4-36c5-4674-85bc-819e7d4dbce4"), "78004453535"));
            // Seven seeded types. Because of the Restrict rule on subscriptions, a type cannot be
            // deleted while a subscription uses it.
            builder.Entity<SubscriptionType>().HasData(
                new SubscriptionType(new Guid("bb1324d5-c18a-473a-8515-b65309f70ee2"), "Info"),
                new SubscriptionType(new Guid("977b988a-9e3d-47da-b818-6b5e5dae0281"), "News"),
                new SubscriptionType(new Guid("2909d41f-2797-4c45-9f3f-9835eb88e515"), "Focus"),
                new SubscriptionType(new Guid("2d6ad0ae-0bec-45ee-99b5-babd534da747"), "Invitation"),
                new SubscriptionType(new Guid("6c002e5f-7a13-44fe-aba0-be39fdf63351"), "Promo"),
                new SubscriptionType(new Guid("939d089b-0243-4f3e-8d05-7829a67dfcf0"), "Trigger"),
                new SubscriptionType(new Guid("faf9517f-abce-45b5-88e9-d7da928be616"), "Service"));
            // Seven seeded reasons, each with a unique code.
            builder.Entity<UnsubscribeReason>().HasData(
                new UnsubscribeReason(new Guid("d086c650-f6f7-4680-8ddd-014bf9ebbbde"), "Spam"),
                new UnsubscribeReason(new Guid("cf81b86f-8a8e-4c70-8c09-7ca484e6c000"), "TooOften"),
                new UnsubscribeReason(new Guid("2a0dbf6d-70d8-4103-b04e-feac622bb8f4"), "NotInterested"),
                new UnsubscribeReason(new Guid("4b02cc87-8cdb-464a-bca4-f592fd003039"), "OnlyOnePromo"),
                new UnsubscribeReason(new Guid("3ce227df-d871-4bf7-991c-09b54b0e30b7"), "InappropriateContent"),
                new UnsubscribeReason(new Guid("efed7fe2-644d-4b5b-bfcf-335d2df88cec"), "SeekInformationMyself"),
                new UnsubscribeReason(new Guid("cf765f93-ae6f-40f6-977b-bed6282f1f5e"), "OtherSources"));
            // One seeded shop with a fixed Id. Purchases and contact events cascade on Shop, so
            // deleting this shop deletes the rows that reference it.
            builder.Entity<Shop>().HasData(
                new Shop(new Guid("35efc3f1-eeca-43f6-afd1-811d7ea5dea1"), "cardsmobile", "Кошелёк - Мобильное приложение "));

            // BaseEntity's ItemSource, CreatedOn and ModifiedOn are not columns of this service's tables.
            foreach (IConventionEntityType type in builder.Model.GetEntityTypes().Where(t => typeof(BaseEntity).IsAssignableFrom(t.ClrType)).ToList())
                foreach (var name in new[] { nameof(BaseEntity.ItemSource), nameof(BaseEntity.CreatedOn), nameof(BaseEntity.ModifiedOn) })
                    type.Builder.Ignore(name);
        }

        /// <summary>
        /// EnsureCreated builds the schema and the seed rows only when the database has no tables
        /// yet. On an existing database it makes no change, so edits to OnModelCreating reach only
        /// newly created databases.
        /// </summary>
        public void ApplyMigrations()
        {
            // The shipped migrations start from a schema none of them creates: the current model is created instead.
            Database.EnsureCreated();
        }

        /// <summary>
        /// Only adds the row to the change tracker. The row is written by the caller's next
        /// SaveChanges, in the same transaction as the caller's other changes. From is set on the
        /// caller's object before serializing, so Body includes it. Serialize uses the type T, not
        /// the runtime type: if a ContactCreatedEvent is passed with T as IntegrationEvent, Body
        /// holds only IntegrationEvent's properties.
        /// </summary>
        public void SaveEvent<T>(string eventName, T @event) where T : IntegrationEvent
        {
            @event.From = EventLogOptions.SenderName;
            EventLog.Add(new EventLogItem { Type = eventName, Body = JsonSerializer.Serialize(@event) });
        }

        /// <summary>
        /// Loads every pending row at once, untracked, in ascending Id order. Because the rows are
        /// not tracked, the raw deletes that follow leave no stale entities in the context.
        /// </summary>
        public IList<EventLogItem> GetEvents() => EventLog.AsNoTracking().OrderBy(e => e.Id).ToList();

        /// <summary>
        /// Runs at once as its own command instead of waiting for SaveChanges, and the interpolated
        /// id is sent as a parameter. An id with no matching row deletes nothing and raises no
        /// error.
        /// </summary>
        public void DeleteEvent(long logItemId)
            => Database.ExecuteSqlInterpolated($@"DELETE FROM ""EventLog"" WHERE ""Id""={logItemId}");
    }
}
