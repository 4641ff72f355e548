/*
 * Reshapes how purchase benefits store the timing of bonus charges, for the PostgreSQL-backed
 * DbStorage context. Two existing ChargeBonus columns in PurchaseBenefit are renamed into an
 * activation period and an expiration period. Six new non-null columns are added beside them, and
 * the BONUS_POINT_ACTIVATION_PERIOD row is removed from the Setting table. Up applies these steps
 * and Down undoes them in reverse, restoring the old column names and re-inserting the setting.
 * BuildTargetModel records the whole entity model as it stands once Up has run, including the
 * nested owned types whose columns Up creates.
 */
using System;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Metadata;
using Microsoft.EntityFrameworkCore.Migrations;
using Talneren.Loyalty.Processing.Storage;

namespace Talneren.Loyalty.Processing.Storage.Migrations
{
    /// <summary>
    /// The DbContext attribute binds this migration to DbStorage, and the Migration attribute gives
    /// the id that EF Core sorts by when deciding which migrations are still pending for a
    /// database.
    /// </summary>
    [DbContext(typeof(DbStorage))]
    [Migration("20190812064814_ChangePromoBonusCharge")]
    public class ChangePromoBonusCharge : Migration
    {
        /// <summary>
        /// Runs in three stages: remove the setting row, rename the two old columns, then add the
        /// new ones. The renames come before the adds, so each group (Activation, Expiration) ends
        /// up with four columns matching the four properties in BuildTargetModel.
        /// </summary>
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // Removes the row by its string primary key. The seed list in BuildTargetModel no
            // longer contains this Id, which keeps seeded data and database consistent.
            migrationBuilder.DeleteData(
                table: "Setting",
                keyColumn: "Id",
                keyValue: "BONUS_POINT_ACTIVATION_PERIOD");

            // A rename keeps the column's stored values and type. Whatever a benefit held under
            // ValidityType is afterwards read as Expiration.Period, which the target model maps as
            // an int.
            migrationBuilder.RenameColumn(
                name: "ChargeBonus_Validity_ValidityType",
                table: "PurchaseBenefit",
                newName: "ChargeBonus_Expiration_Period");

            // Likewise, the old Validity values become Activation.Period unchanged. No conversion
            // step follows, so existing rows keep their numbers under the new meaning.
            migrationBuilder.RenameColumn(
                name: "ChargeBonus_Validity_Validity",
                table: "PurchaseBenefit",
                newName: "ChargeBonus_Activation_Period");

            // Adding a non-null column to a table that may already hold rows needs a default, so
            // every existing benefit gets ActivateType 0 here.
            migrationBuilder.AddColumn<int>(
                name: "ChargeBonus_Activation_ActivateType",
                table: "PurchaseBenefit",
                nullable: false,
                defaultValue: 0);

            // new DateTime(1, 1, 1, ...) is DateTime.MinValue with Unspecified kind. It is the
            // value existing rows receive, because the column is declared non-null with no other
            // source of data.
            migrationBuilder.AddColumn<DateTime>(
                name: "ChargeBonus_Activation_Date",
                table: "PurchaseBenefit",
                nullable: false,
                defaultValue: new DateTime(1, 1, 1, 0, 0, 0, 0, DateTimeKind.Unspecified));

            // Existing rows get PeriodType 0 alongside the renamed Activation_Period value.
            migrationBuilder.AddColumn<int>(
                name: "ChargeBonus_Activation_PeriodType",
                table: "PurchaseBenefit",
                nullable: false,
                defaultValue: 0);

            // Same MinValue default as the activation date, applied to the expiration group.
            migrationBuilder.AddColumn<DateTime>(
                name: "ChargeBonus_Expiration_Date",
                table: "PurchaseBenefit",
                nullable: false,
                defaultValue: new DateTime(1, 1, 1, 0, 0, 0, 0, DateTimeKind.Unspecified));

            // ExpireType starts at 0 for every row that exists when Up runs.
            migrationBuilder.AddColumn<int>(
                name: "ChargeBonus_Expiration_ExpireType",
                table: "PurchaseBenefit",
                nullable: false,
                defaultValue: 0);

            // The last of the six added columns. Together with the two renames it completes the
            // eight ChargeBonus_Activation_* and ChargeBonus_Expiration_* columns.
            migrationBuilder.AddColumn<int>(
                name: "ChargeBonus_Expiration_PeriodType",
                table: "PurchaseBenefit",
                nullable: false,
                defaultValue: 0);
        }

        /// <summary>
        /// Mirrors Up in reverse order: drop the six added columns, rename the two columns back,
        /// then restore the setting row.
        /// </summary>
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // Dropping discards any activation or expiration data written since Up ran. Only the
            // two renamed Period columns survive the rollback.
            migrationBuilder.DropColumn(
                name: "ChargeBonus_Activation_ActivateType",
                table: "PurchaseBenefit");

            migrationBuilder.DropColumn(
                name: "ChargeBonus_Activation_Date",
                table: "PurchaseBenefit");

            migrationBuilder.DropColumn(
                name: "ChargeBonus_Activation_PeriodType",
                table: "PurchaseBenefit");

            migrationBuilder.DropColumn(
                name: "ChargeBonus_Expiration_Date",
                table: "PurchaseBenefit");

            migrationBuilder.DropColumn(
                name: "ChargeBonus_Expiration_ExpireType",
                table: "PurchaseBenefit");

            migrationBuilder.DropColumn(
                name: "ChargeBonus_Expiration_PeriodType",
                table: "PurchaseBenefit");

            // Puts the Period values back under their old names without changing them, so a round
            // trip of Up then Down leaves those two columns as they were.
            migrationBuilder.RenameColumn(
                name: "ChargeBonus_Expiration_Period",
                table: "PurchaseBenefit",
                newName: "ChargeBonus_Validity_ValidityType");

            migrationBuilder.RenameColumn(
                name: "ChargeBonus_Activation_Period",
                table: "PurchaseBenefit",
                newName: "ChargeBonus_Validity_Validity");

            // Writes the fixed value "14" whatever value Up deleted, because Up keeps no copy of
            // it. Id is the table's primary key, so the insert fails if a row with this Id already
            // exists.
            migrationBuilder.InsertData(
                table: "Setting",
                columns: new[] { "Id", "Value" },
                values: new object[] { "BONUS_POINT_ACTIVATION_PERIOD", "14" });
        }

        /// <summary>
        /// Describes entity types by their full type-name strings instead of CLR types. Each entity
        /// is configured in two passes: first its properties, keys and indexes, then, further down,
        /// its relationships and owned types.
        /// </summary>
        protected override void BuildTargetModel(ModelBuilder modelBuilder)
        {
#pragma warning disable 612, 618
            // SerialColumn makes PostgreSQL serial columns the value-generation strategy.
            // MaxIdentifierLength 63 is PostgreSQL's identifier limit, which EF Core uses when it
            // derives and shortens key, index and constraint names.
            modelBuilder
                .HasAnnotation("Npgsql:ValueGenerationStrategy", Npgsql.EntityFrameworkCore.PostgreSQL.Metadata.NpgsqlValueGenerationStrategy.SerialColumn)
                .HasAnnotation("ProductVersion", "2.2.6-servicing-10079")
                .HasAnnotation("Relational:MaxIdentifierLength", 63);

            // Application settings are plain string key/value rows in the Setting table.
            modelBuilder.Entity("Talneren.Loyalty.Processing.Application.Settings.LoyaltyProgramSetting", b =>
                {
                    b.Property<string>("Id")
                        .ValueGeneratedOnAdd();

                    b.Property<string>("Value");

                    b.HasKey("Id");

                    b.ToTable("Setting");

                    // Seed rows listed here are the settings EF Core expects to exist after this
                    // migration. Comparing this list with the previous model is what yields the
                    // DeleteData in Up. Values are stored as strings, some as JSON text, and are
                    // parsed by their readers.
                    b.HasData(
                        new
                        {
                            Id = "MONEY_TO_BONUS_POINT_RATIO",
                            Value = "1.0"
                        },
                        new
                        {
                            Id = "AVAILABLE_BONUSES_PERCENTS",
                            Value = "[{\"from\":0,\"value\":100}]"
                        },
                        new
                        {
                            Id = "PAYMENT_FORMS",
                            Value = "[\"0\"]"
                        },
                        new
                        {
                            Id = "CASH_BOX_SMS_TEMPLATE",
                            Value = "Скажите продавцу код [#Code#]! Покупка в магазине [#DateTime#]"
                        },
                        new
                        {
                            Id = "NEED_SEND_SMS_FROM_CASH_BOX",
                            Value = "true"
                        },
                        new
                        {
                            Id = "CASH_BOX_SMS_SENDER_NAME",
                            Value = "Talneren"
                        });
                });

            // ContactId is a non-null Guid, so every bonus charge belongs to a contact.
            // PromotionId and PurchaseId are nullable, so a charge may stand without either.
            modelBuilder.Entity("Talneren.Loyalty.Processing.Domain.BonusCharge", b =>
                {
                    b.Property<Guid>("Id")
                        .ValueGeneratedOnAdd();

                    b.Property<double>("Amount");

                    b.Property<Guid>("ContactId");

                    b.Property<DateTime>("FinishDate");

                    b.Property<Guid?>("PromotionId");

                    b.Property<Guid?>("PurchaseId");

                    b.Property<DateTime>("StartDate");

                    b.HasKey("Id");

                    // One index per foreign key column, so lookups by contact, promotion or
                    // purchase avoid scanning the table.
                    b.HasIndex("ContactId");

                    b.HasIndex("PromotionId");

                    b.HasIndex("PurchaseId");

                    b.ToTable("BonusCharge");
                });

            // Unlike BonusCharge, ContactId is nullable here. The extra index on Date supports
            // queries that filter or order expenses by time.
            modelBuilder.Entity("Talneren.Loyalty.Processing.Domain.BonusExpense", b =>
                {
                    b.Property<Guid>("Id")
                        .ValueGeneratedOnAdd();

                    b.Property<double>("Amount");

                    b.Property<Guid?>("ContactId");

                    b.Property<DateTime>("Date");

                    b.Property<Guid?>("PurchaseId");

                    b.HasKey("Id");

                    b.HasIndex("ContactId");

                    b.HasIndex("Date");

                    b.HasIndex("PurchaseId");

                    b.ToTable("BonusExpense");
                });

            // A card may exist without a contact (nullable ContactId). State is an int column.
            modelBuilder.Entity("Talneren.Loyalty.Processing.Domain.Card", b =>
                {
                    b.Property<Guid>("Id")
                        .ValueGeneratedOnAdd();

                    b.Property<Guid?>("ContactId");

                    b.Property<string>("Number")
                        .IsRequired();

                    b.Property<int>("State");

                    b.HasKey("Id");

                    b.HasIndex("ContactId");

                    // The unique index makes the database reject a second card with the same
                    // Number.
                    b.HasIndex("Number")
                        .IsUnique();

                    b.ToTable("Card");
                });

            // Code is required and unique, so each cashdesk code appears once.
            modelBuilder.Entity("Talneren.Loyalty.Processing.Domain.Cashdesk", b =>
                {
                    b.Property<Guid>("Id")
                        .ValueGeneratedOnAdd();

                    b.Property<string>("Code")
                        .IsRequired();

                    b.HasKey("Id");

                    b.HasIndex("Code")
                        .IsUnique();

                    b.ToTable("Cashdesk");
                });

            // The Phone index is not unique, so several contacts may share one phone value.
            modelBuilder.Entity("Talneren.Loyalty.Processing.Domain.Contact", b =>
                {
                    b.Property<Guid>("Id")
                        .ValueGeneratedOnAdd();

                    b.Property<string>("Name");

                    b.Property<string>("Phone");

                    b.HasKey("Id");

                    b.HasIndex("Phone");

                    b.ToTable("Contact");
                });

            // A segment can either match all contacts (All) or carry an explicit list. ContactIds
            // is a Guid array, which Npgsql maps to a PostgreSQL array column with no foreign key
            // to Contact.
            modelBuilder.Entity("Talneren.Loyalty.Processing.Domain.ContactSegment", b =>
                {
                    b.Property<Guid>("Id")
                        .ValueGeneratedOnAdd();

                    b.Property<bool>("All");

                    b.Property<Guid[]>("ContactIds");

                    b.Property<string>("Name")
                        .IsRequired();

                    b.HasKey("Id");

                    b.ToTable("ContactSegment");
                });

            modelBuilder.Entity("Talneren.Loyalty.Processing.Domain.Product", b =>
                {
                    b.Property<Guid>("Id")
                        .ValueGeneratedOnAdd();

                    b.Property<string>("Code")
                        .IsRequired();

                    b.Property<string>("Name")
                        .IsRequired();

                    b.HasKey("Id");

                    b.HasIndex("Code")
                        .IsUnique();

                    b.ToTable("Product");
                });

            // Same shape as ContactSegment but over products: an All flag or a Guid array of
            // product ids, with no foreign key to Product.
            modelBuilder.Entity("Talneren.Loyalty.Processing.Domain.ProductSegment", b =>
                {
                    b.Property<Guid>("Id")
                        .ValueGeneratedOnAdd();

                    b.Property<bool>("All");

                    b.Property<string>("Name")
                        .IsRequired();

                    b.Property<Guid[]>("ProductIds");

                    b.HasKey("Id");

                    b.ToTable("ProductSegment");
                });

            // The Code index is not unique, unlike Card.Number. PoolId is a required Guid, so
            // every code belongs to a pool.
            modelBuilder.Entity("Talneren.Loyalty.Processing.Domain.PromoCode", b =>
                {
                    b.Property<Guid>("Id")
                        .ValueGeneratedOnAdd();

                    b.Property<string>("Code")
                        .IsRequired();

                    b.Property<Guid?>("ContactId");

                    b.Property<bool>("IsUsed");

                    b.Property<Guid>("PoolId");

                    b.HasKey("Id");

                    b.HasIndex("Code");

                    b.HasIndex("ContactId");

                    b.HasIndex("PoolId");

                    b.ToTable("PromoCode");
                });

            // A pool holds only the CanUseManyTimes flag. The codes point to it through PoolId.
            modelBuilder.Entity("Talneren.Loyalty.Processing.Domain.PromoCodePool", b =>
                {
                    b.Property<Guid>("Id")
                        .ValueGeneratedOnAdd();

                    b.Property<bool>("CanUseManyTimes");

                    b.HasKey("Id");

                    b.ToTable("PromoCodePool");
                });

            // The owned parts configured later (Arbitration, ValidityPeriod) share this Promotion
            // table.
            modelBuilder.Entity("Talneren.Loyalty.Processing.Domain.Promotion", b =>
                {
                    b.Property<Guid>("Id")
                        .ValueGeneratedOnAdd();

                    b.Property<string>("Description");

                    b.Property<bool>("IsActive");

                    b.Property<string>("Name")
                        .IsRequired();

                    b.HasKey("Id");

                    b.ToTable("Promotion");
                });

            // Every foreign key here is nullable, so a purchase can be stored without a cashdesk,
            // contact or shop. PaymentForm is also nullable.
            modelBuilder.Entity("Talneren.Loyalty.Processing.Domain.Purchase", b =>
                {
                    b.Property<Guid>("Id")
                        .ValueGeneratedOnAdd();

                    b.Property<double>("Amount");

                    b.Property<Guid?>("CashdeskId");

                    b.Property<Guid?>("ContactId");

                    // CustomFields is kept as PostgreSQL jsonb and mapped as a plain string on the
                    // entity side.
                    b.Property<string>("CustomFields")
                        .HasColumnType("jsonb");

                    b.Property<DateTime>("Date");

                    // ExternalId is required and indexed but not unique, so the database does not
                    // stop two purchases from sharing it.
                    b.Property<string>("ExternalId")
                        .IsRequired();

                    b.Property<string>("Number");

                    b.Property<int?>("PaymentForm");

                    b.Property<Guid?>("ShopId");

                    b.Property<int>("Status");

                    b.HasKey("Id");

                    b.HasIndex("CashdeskId");

                    b.HasIndex("ContactId");

                    b.HasIndex("ExternalId");

                    b.HasIndex("ShopId");

                    b.ToTable("Purchase");
                });

            // Refund Number is unique, while the link to the original purchase and the shop stay
            // optional.
            modelBuilder.Entity("Talneren.Loyalty.Processing.Domain.Refund", b =>
                {
                    b.Property<Guid>("Id")
                        .ValueGeneratedOnAdd();

                    b.Property<DateTime>("Date");

                    b.Property<string>("Number")
                        .IsRequired();

                    b.Property<Guid?>("PurchaseId");

                    b.Property<Guid?>("ShopId");

                    b.HasKey("Id");

                    b.HasIndex("Number")
                        .IsUnique();

                    b.HasIndex("PurchaseId");

                    b.HasIndex("ShopId");

                    b.ToTable("Refund");
                });

            // Shop Code is required and unique, like Cashdesk and Product codes.
            modelBuilder.Entity("Talneren.Loyalty.Processing.Domain.Shop", b =>
                {
                    b.Property<Guid>("Id")
                        .ValueGeneratedOnAdd();

                    b.Property<string>("Code")
                        .IsRequired();

                    b.Property<string>("Name")
                        .IsRequired();

                    b.HasKey("Id");

                    b.HasIndex("Code")
                        .IsUnique();

                    b.ToTable("Shop");
                });

            // Second configuration pass for BonusCharge. EF Core merges it with the first pass, so
            // relationships are declared separately from columns.
            modelBuilder.Entity("Talneren.Loyalty.Processing.Domain.BonusCharge", b =>
                {
                    // Deleting a contact cascades to its bonus charges, matching the non-null
                    // ContactId.
                    b.HasOne("Talneren.Loyalty.Processing.Domain.Contact", "Contact")
                        .WithMany()
                        .HasForeignKey("ContactId")
                        .OnDelete(DeleteBehavior.Cascade);

                    // No delete behavior is set for the optional Promotion and Purchase links, so
                    // they fall back to EF Core's default for optional relationships.
                    b.HasOne("Talneren.Loyalty.Processing.Domain.Promotion", "Promotion")
                        .WithMany()
                        .HasForeignKey("PromotionId");

                    b.HasOne("Talneren.Loyalty.Processing.Domain.Purchase", "Purchase")
                        .WithMany()
                        .HasForeignKey("PurchaseId");
                });

            // Both links of an expense are optional and set no delete behavior.
            modelBuilder.Entity("Talneren.Loyalty.Processing.Domain.BonusExpense", b =>
                {
                    b.HasOne("Talneren.Loyalty.Processing.Domain.Contact", "Contact")
                        .WithMany()
                        .HasForeignKey("ContactId");

                    b.HasOne("Talneren.Loyalty.Processing.Domain.Purchase", "Purchase")
                        .WithMany()
                        .HasForeignKey("PurchaseId");
                });

            modelBuilder.Entity("Talneren.Loyalty.Processing.Domain.Card", b =>
                {
                    b.HasOne("Talneren.Loyalty.Processing.Domain.Contact", "Contact")
                        .WithMany()
                        .HasForeignKey("ContactId");
                });

            // The contact link of a promo code is optional. The pool link below is required and
            // cascades, so removing a pool removes its codes.
            modelBuilder.Entity("Talneren.Loyalty.Processing.Domain.PromoCode", b =>
                {
                    b.HasOne("Talneren.Loyalty.Processing.Domain.Contact", "Contact")
                        .WithMany()
                        .HasForeignKey("ContactId");

                    b.HasOne("Talneren.Loyalty.Processing.Domain.PromoCodePool", "Pool")
                        .WithMany()
                        .HasForeignKey("PoolId")
                        .OnDelete(DeleteBehavior.Cascade);
                });

            // Promotion's owned types: two single parts stored in the Promotion row, and four
            // collections each in their own table.
            modelBuilder.Entity("Talneren.Loyalty.Processing.Domain.Promotion", b =>
                {
                    // Arbitration lives in the Promotion table (table splitting) and is keyed by
                    // PromotionId, the Promotion's own key, so there is at most one per promotion.
                    b.OwnsOne("Talneren.Loyalty.Processing.Domain.Arbitration", "Arbitration", b1 =>
                        {
                            b1.Property<Guid>("PromotionId");

                            b1.Property<bool>("ExcludeAll");

                            // ExcludedPromos is a Guid array with no foreign key, so referenced
                            // promotions are not checked by the database.
                            b1.Property<Guid[]>("ExcludedPromos");

                            b1.Property<int>("Priority");

                            b1.HasKey("PromotionId");

                            b1.ToTable("Promotion");

                            b1.HasOne("Talneren.Loyalty.Processing.Domain.Promotion")
                                .WithOne("Arbitration")
                                .HasForeignKey("Talneren.Loyalty.Processing.Domain.Arbitration", "PromotionId")
                                .OnDelete(DeleteBehavior.Cascade);
                        });

                    // The composite key (PromotionId, ContactSegmentId) lets a segment be attached
                    // to a given promotion only once. Deleting either side cascades to the link
                    // row.
                    b.OwnsMany("Talneren.Loyalty.Processing.Domain.ContactSegmentInPromotion", "ContactSegments", b1 =>
                        {
                            b1.Property<Guid>("PromotionId");

                            b1.Property<Guid>("ContactSegmentId");

                            b1.HasKey("PromotionId", "ContactSegmentId");

                            b1.HasIndex("ContactSegmentId");

                            b1.ToTable("ContactSegmentInPromotion");

                            b1.HasOne("Talneren.Loyalty.Processing.Domain.ContactSegment", "ContactSegment")
                                .WithMany()
                                .HasForeignKey("ContactSegmentId")
                                .OnDelete(DeleteBehavior.Cascade);

                            b1.HasOne("Talneren.Loyalty.Processing.Domain.Promotion")
                                .WithMany("ContactSegments")
                                .HasForeignKey("PromotionId")
                                .OnDelete(DeleteBehavior.Cascade);
                        });

                    // Same link pattern for promo-code pools. A pool appears at most once per
                    // promotion, and deleting the pool or the promotion removes the link.
                    b.OwnsMany("Talneren.Loyalty.Processing.Domain.PromoCodePoolInPromotion", "PromoCodePools", b1 =>
                        {
                            b1.Property<Guid>("PromotionId");

                            b1.Property<Guid>("PoolId");

                            b1.HasKey("PromotionId", "PoolId");

                            b1.HasIndex("PoolId");

                            b1.ToTable("PromoCodePoolInPromotion");

                            b1.HasOne("Talneren.Loyalty.Processing.Domain.PromoCodePool", "Pool")
                                .WithMany()
                                .HasForeignKey("PoolId")
                                .OnDelete(DeleteBehavior.Cascade);

                            b1.HasOne("Talneren.Loyalty.Processing.Domain.Promotion")
                                .WithMany("PromoCodePools")
                                .HasForeignKey("PromotionId")
                                .OnDelete(DeleteBehavior.Cascade);
                        });

                    // Also split into the Promotion table. Start and finish dates are required,
                    // while the times of day are nullable TimeSpan values.
                    b.OwnsOne("Talneren.Loyalty.Processing.Domain.PromoValidityPeriod", "ValidityPeriod", b1 =>
                        {
                            b1.Property<Guid>("PromotionId");

                            // DaysOfWeek is a byte array, stored as PostgreSQL bytea.
                            b1.Property<byte[]>("DaysOfWeek");

                            b1.Property<DateTime>("FinishDate");

                            b1.Property<TimeSpan?>("FinishTime");

                            b1.Property<DateTime>("StartDate");

                            b1.Property<TimeSpan?>("StartTime");

                            b1.HasKey("PromotionId");

                            b1.ToTable("Promotion");

                            b1.HasOne("Talneren.Loyalty.Processing.Domain.Promotion")
                                .WithOne("ValidityPeriod")
                                .HasForeignKey("Talneren.Loyalty.Processing.Domain.PromoValidityPeriod", "PromotionId")
                                .OnDelete(DeleteBehavior.Cascade);
                        });

                    // Benefits are stored in their own PurchaseBenefit table and keyed by
                    // (PromotionId, Id), so an Id only has to be unique within its promotion.
                    b.OwnsMany("Talneren.Loyalty.Processing.Domain.PurchaseBenefit", "PurchaseBenefits", b1 =>
                        {
                            b1.Property<Guid>("PromotionId");

                            b1.Property<Guid>("Id");

                            // Conditions is jsonb text, so the database keeps its structure
                            // unvalidated.
                            b1.Property<string>("Conditions")
                                .HasColumnType("jsonb");

                            b1.Property<int>("Type");

                            b1.HasKey("PromotionId", "Id");

                            b1.ToTable("PurchaseBenefit");

                            b1.HasOne("Talneren.Loyalty.Processing.Domain.Promotion")
                                .WithMany("PurchaseBenefits")
                                .HasForeignKey("PromotionId")
                                .OnDelete(DeleteBehavior.Cascade);

                            // ChargeBonus is owned by the benefit and shares the PurchaseBenefit
                            // table. EF Core names an owned property's column Navigation_Property,
                            // which is where the ChargeBonus_ prefix in Up and Down comes from.
                            b1.OwnsOne("Talneren.Loyalty.Processing.Domain.ChargeBonusBenefit.ChargeBonusParameters", "ChargeBonus", b2 =>
                                {
                                    b2.Property<Guid>("PurchaseBenefitPromotionId");

                                    b2.Property<Guid>("PurchaseBenefitId");

                                    b2.Property<int>("Amount");

                                    b2.Property<int>("Type");

                                    b2.HasKey("PurchaseBenefitPromotionId", "PurchaseBenefitId");

                                    // Owned types keyed by the owner's composite key can be split
                                    // into the same table, so ChargeBonus, Activation, Expiration
                                    // and Discount all add columns to PurchaseBenefit rows.
                                    b2.ToTable("PurchaseBenefit");

                                    b2.HasOne("Talneren.Loyalty.Processing.Domain.PurchaseBenefit")
                                        .WithOne("ChargeBonus")
                                        .HasForeignKey("Talneren.Loyalty.Processing.Domain.ChargeBonusBenefit.ChargeBonusParameters", "PurchaseBenefitPromotionId", "PurchaseBenefitId")
                                        .OnDelete(DeleteBehavior.Cascade);

                                    // Activation is nested one level deeper, so its columns read
                                    // ChargeBonus_Activation_ActivateType, _Date, _Period and
                                    // _PeriodType: the four columns Up produces.
                                    b2.OwnsOne("Talneren.Loyalty.Processing.Domain.ChargeBonusBenefit.BonusActivation", "Activation", b3 =>
                                        {
                                            b3.Property<Guid>("ChargeBonusParametersPurchaseBenefitPromotionId");

                                            b3.Property<Guid>("ChargeBonusParametersPurchaseBenefitId");

                                            b3.Property<int>("ActivateType");

                                            b3.Property<DateTime>("Date");

                                            // Period is an int. This property maps to the column
                                            // renamed from ChargeBonus_Validity_Validity.
                                            b3.Property<int>("Period");

                                            b3.Property<int>("PeriodType");

                                            b3.HasKey("ChargeBonusParametersPurchaseBenefitPromotionId", "ChargeBonusParametersPurchaseBenefitId");

                                            b3.ToTable("PurchaseBenefit");

                                            b3.HasOne("Talneren.Loyalty.Processing.Domain.ChargeBonusBenefit.ChargeBonusParameters")
                                                .WithOne("Activation")
                                                .HasForeignKey("Talneren.Loyalty.Processing.Domain.ChargeBonusBenefit.BonusActivation", "ChargeBonusParametersPurchaseBenefitPromotionId", "ChargeBonusParametersPurchaseBenefitId")
                                                .OnDelete(DeleteBehavior.Cascade);
                                        });

                                    // The Expiration group mirrors Activation, with ExpireType in
                                    // place of ActivateType. Its four columns are the other half
                                    // of what Up creates.
                                    b2.OwnsOne("Talneren.Loyalty.Processing.Domain.ChargeBonusBenefit.BonusExpiration", "Expiration", b3 =>
                                        {
                                            b3.Property<Guid>("ChargeBonusParametersPurchaseBenefitPromotionId");

                                            b3.Property<Guid>("ChargeBonusParametersPurchaseBenefitId");

                                            b3.Property<DateTime>("Date");

                                            b3.Property<int>("ExpireType");

                                            // Maps to the column renamed from
                                            // ChargeBonus_Validity_ValidityType.
                                            b3.Property<int>("Period");

                                            b3.Property<int>("PeriodType");

                                            b3.HasKey("ChargeBonusParametersPurchaseBenefitPromotionId", "ChargeBonusParametersPurchaseBenefitId");

                                            b3.ToTable("PurchaseBenefit");

                                            b3.HasOne("Talneren.Loyalty.Processing.Domain.ChargeBonusBenefit.ChargeBonusParameters")
                                                .WithOne("Expiration")
                                                .HasForeignKey("Talneren.Loyalty.Processing.Domain.ChargeBonusBenefit.BonusExpiration", "ChargeBonusParametersPurchaseBenefitPromotionId", "ChargeBonusParametersPurchaseBenefitId")
                                                .OnDelete(DeleteBehavior.Cascade);
                                        });
                                });

                            // Discount also shares the PurchaseBenefit table, adding a
                            // Discount_Percent int column.
                            b1.OwnsOne("Talneren.Loyalty.Processing.Domain.Discount", "Discount", b2 =>
                                {
                                    b2.Property<Guid>("PurchaseBenefitPromotionId");

                                    b2.Property<Guid>("PurchaseBenefitId");

                                    b2.Property<int>("Percent");

                                    b2.HasKey("PurchaseBenefitPromotionId", "PurchaseBenefitId");

                                    b2.ToTable("PurchaseBenefit");

                                    b2.HasOne("Talneren.Loyalty.Processing.Domain.PurchaseBenefit")
                                        .WithOne("Discount")
                                        .HasForeignKey("Talneren.Loyalty.Processing.Domain.Discount", "PurchaseBenefitPromotionId", "PurchaseBenefitId")
                                        .OnDelete(DeleteBehavior.Cascade);
                                });
                        });

                    // Shop links follow the same composite-key pattern as the segments and pools.
                    // A shop appears once per promotion, and deleting the shop or the promotion
                    // cascades.
                    b.OwnsMany("Talneren.Loyalty.Processing.Domain.ShopInPromotion", "Shops", b1 =>
                        {
                            b1.Property<Guid>("PromotionId");

                            b1.Property<Guid>("ShopId");

                            b1.HasKey("PromotionId", "ShopId");

                            b1.HasIndex("ShopId");

                            b1.ToTable("ShopInPromotion");

                            b1.HasOne("Talneren.Loyalty.Processing.Domain.Promotion")
                                .WithMany("Shops")
                                .HasForeignKey("PromotionId")
                                .OnDelete(DeleteBehavior.Cascade);

                            b1.HasOne("Talneren.Loyalty.Processing.Domain.Shop", "Shop")
                                .WithMany()
                                .HasForeignKey("ShopId")
                                .OnDelete(DeleteBehavior.Cascade);
                        });
                });

            // Purchase relationships are all optional and set no delete behavior. The owned
            // collections below live in separate tables.
            modelBuilder.Entity("Talneren.Loyalty.Processing.Domain.Purchase", b =>
                {
                    b.HasOne("Talneren.Loyalty.Processing.Domain.Cashdesk", "Cashdesk")
                        .WithMany()
                        .HasForeignKey("CashdeskId");

                    b.HasOne("Talneren.Loyalty.Processing.Domain.Contact", "Contact")
                        .WithMany()
                        .HasForeignKey("ContactId");

                    b.HasOne("Talneren.Loyalty.Processing.Domain.Shop", "Shop")
                        .WithMany()
                        .HasForeignKey("ShopId");

                    // Payments are keyed by (PurchaseId, Id) and are removed together with their
                    // purchase.
                    b.OwnsMany("Talneren.Loyalty.Processing.Domain.Payment", "Payments", b1 =>
                        {
                            b1.Property<Guid>("PurchaseId");

                            b1.Property<Guid>("Id");

                            b1.Property<double>("Amount");

                            b1.Property<int>("Type");

                            b1.HasKey("PurchaseId", "Id");

                            b1.ToTable("Payment");

                            b1.HasOne("Talneren.Loyalty.Processing.Domain.Purchase")
                                .WithMany("Payments")
                                .HasForeignKey("PurchaseId")
                                .OnDelete(DeleteBehavior.Cascade);
                        });

                    // The composite key makes a promo code appear at most once per purchase.
                    // Deleting the promo code also deletes its link rows.
                    b.OwnsMany("Talneren.Loyalty.Processing.Domain.PromoCodeInPurchase", "PromoCodes", b1 =>
                        {
                            b1.Property<Guid>("PurchaseId");

                            b1.Property<Guid>("PromoCodeId");

                            b1.HasKey("PurchaseId", "PromoCodeId");

                            b1.HasIndex("PromoCodeId");

                            b1.ToTable("PromoCodeInPurchase");

                            b1.HasOne("Talneren.Loyalty.Processing.Domain.PromoCode", "PromoCode")
                                .WithMany()
                                .HasForeignKey("PromoCodeId")
                                .OnDelete(DeleteBehavior.Cascade);

                            b1.HasOne("Talneren.Loyalty.Processing.Domain.Purchase")
                                .WithMany("PromoCodes")
                                .HasForeignKey("PurchaseId")
                                .OnDelete(DeleteBehavior.Cascade);
                        });

                    // Product lines are keyed by (PurchaseId, Id). ProductId is required and
                    // cascades, so deleting a product removes the purchase lines that reference
                    // it.
                    b.OwnsMany("Talneren.Loyalty.Processing.Domain.PurchaseProduct", "Products", b1 =>
                        {
                            b1.Property<Guid>("PurchaseId");

                            b1.Property<Guid>("Id");

                            b1.Property<double>("Amount");

                            // Index is a plain int with no uniqueness rule here. It is a separate
                            // column from the line's Id.
                            b1.Property<int>("Index");

                            b1.Property<double>("Price");

                            b1.Property<Guid>("ProductId");

                            b1.Property<double>("Quantity");

                            b1.HasKey("PurchaseId", "Id");

                            b1.HasIndex("ProductId");

                            b1.ToTable("PurchaseProduct");

                            b1.HasOne("Talneren.Loyalty.Processing.Domain.Product", "Product")
                                .WithMany()
                                .HasForeignKey("ProductId")
                                .OnDelete(DeleteBehavior.Cascade);

                            b1.HasOne("Talneren.Loyalty.Processing.Domain.Purchase")
                                .WithMany("Products")
                                .HasForeignKey("PurchaseId")
                                .OnDelete(DeleteBehavior.Cascade);
                        });
                });

            // Both Refund links are optional, as on Purchase.
            modelBuilder.Entity("Talneren.Loyalty.Processing.Domain.Refund", b =>
                {
                    b.HasOne("Talneren.Loyalty.Processing.Domain.Purchase", "Purchase")
                        .WithMany()
                        .HasForeignKey("PurchaseId");

                    b.HasOne("Talneren.Loyalty.Processing.Domain.Shop", "Shop")
                        .WithMany()
                        .HasForeignKey("ShopId");

                    // Refund lines copy the purchase-line layout (Amount, Index, Price, ProductId,
                    // Quantity) and are keyed by (RefundId, Id), with the same cascades to Product
                    // and to the owning Refund.
                    b.OwnsMany("Talneren.Loyalty.Processing.Domain.RefundProduct", "Products", b1 =>
                        {
                            b1.Property<Guid>("RefundId");

                            b1.Property<Guid>("Id");

                            b1.Property<double>("Amount");

                            b1.Property<int>("Index");

                            b1.Property<double>("Price");

                            b1.Property<Guid>("ProductId");

                            b1.Property<double>("Quantity");

                            b1.HasKey("RefundId", "Id");

                            b1.HasIndex("ProductId");

                            b1.ToTable("RefundProduct");

                            b1.HasOne("Talneren.Loyalty.Processing.Domain.Product", "Product")
                                .WithMany()
                                .HasForeignKey("ProductId")
                                .OnDelete(DeleteBehavior.Cascade);

                            b1.HasOne("Talneren.Loyalty.Processing.Domain.Refund")
                                .WithMany("Products")
                                .HasForeignKey("RefundId")
                                .OnDelete(DeleteBehavior.Cascade);
                        });
                });
#pragma warning restore 612, 618
        }
    }
}
