using System;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
using Npgsql.EntityFrameworkCore.PostgreSQL.Metadata;
using Talneren.Loyalty.Processing.Storage;

namespace Talneren.Loyalty.Processing.Storage.Migrations
{
    [DbContext(typeof(DbStorage))]
    [Migration("20200407072132_RemoveProductName")]
    partial class RemoveProductName
    {
        protected override void BuildTargetModel(ModelBuilder modelBuilder)
        {
#pragma warning disable 612, 618
            modelBuilder
                .HasAnnotation("Npgsql:ValueGenerationStrategy", NpgsqlValueGenerationStrategy.SerialColumn)
                .HasAnnotation("ProductVersion", "2.2.6-servicing-10079")
                .HasAnnotation("Relational:MaxIdentifierLength", 63);

            modelBuilder.Entity("Talneren.Common.Events.EventLogItem", b =>
                {
                    b.Property<long>("Id")
                        .ValueGeneratedOnAdd();

                    b.Property<string>("Body");

                    b.Property<string>("Type");

                    b.HasKey("Id");

                    b.ToTable("EventLog");
                });

            modelBuilder.Entity("Talneren.Loyalty.Processing.Application.ContactInSegment", b =>
                {
                    b.Property<Guid>("ContactId");

                    b.Property<Guid>("SegmentId");

                    b.HasKey("ContactId", "SegmentId");

                    b.ToTable("ContactInSegment");
                });

            modelBuilder.Entity("Talneren.Loyalty.Processing.Application.ProductInSegment", b =>
                {
                    b.Property<Guid>("ProductId");

                    b.Property<Guid>("SegmentId");

                    b.HasKey("ProductId", "SegmentId");

                    b.ToTable("ProductInSegment");
                });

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

                    b.Property<Guid>("TypeId");

                    b.HasKey("Id");

                    b.HasIndex("ContactId");

                    b.HasIndex("PromotionId");

                    b.HasIndex("PurchaseId");

                    b.HasIndex("TypeId");

                    b.ToTable("BonusCharge");
                });

            modelBuilder.Entity("Talneren.Loyalty.Processing.Domain.BonusExpense", b =>
                {
                    b.Property<Guid>("Id")
                        .ValueGeneratedOnAdd();

                    b.Property<double>("Amount");

                    b.Property<Guid?>("ContactId");

                    b.Property<DateTime>("Date");

                    b.Property<Guid?>("PurchaseId");

                    b.Property<Guid>("TypeId");

                    b.HasKey("Id");

                    b.HasIndex("ContactId");

                    b.HasIndex("Date");

                    b.HasIndex("PurchaseId");

                    b.HasIndex("TypeId");

                    b.ToTable("BonusExpense");
                });

            modelBuilder.Entity("Talneren.Loyalty.Processing.Domain.BonusType", b =>
                {
                    b.Property<Guid>("Id")
                        .ValueGeneratedOnAdd();

                    b.Property<bool>("AllowRefunds");

                    b.Property<string>("Code")
                        .IsRequired();

                    b.HasKey("Id");

                    b.HasIndex("Code")
                        .IsUnique();

                    b.ToTable("BonusType");

                    b.HasData(
                        new
                        {
                            Id = new Guid("68a2d90c-a55d-4921-a0d6-562202d3810d"),
                            AllowRefunds = false,
                            Code = "main"
                        });
                });

            modelBuilder.Entity("Talneren.Loyalty.Processing.Domain.Brand", b =>
                {
                    b.Property<Guid>("Id")
                        .ValueGeneratedOnAdd();

                    b.Property<string>("CashBoxSmsSenderName");

                    b.Property<string>("CashBoxSmsTemplate");

                    b.Property<string>("Code")
                        .IsRequired();

                    b.Property<bool>("NeedSendSmsFromCashBox");

                    b.HasKey("Id");

                    b.HasIndex("Code")
                        .IsUnique();

                    b.ToTable("Brand");

                    b.HasData(
                        new
                        {
                            Id = new Guid("fa2e8409-c20e-464b-a034-16024a39a3d7"),
                            CashBoxSmsSenderName = "Talneren",
                            CashBoxSmsTemplate = "Скажите продавцу код [#Code#]! Покупка в магазине [#DateTime#]",
                            Code = "default",
                            NeedSendSmsFromCashBox = false
                        });
                });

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

                    b.HasIndex("Number")
                        .IsUnique();

                    b.ToTable("Card");
                });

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

            modelBuilder.Entity("Talneren.Loyalty.Processing.Domain.Contact", b =>
                {
                    b.Property<Guid>("Id")
                        .ValueGeneratedOnAdd();

                    b.Property<Guid?>("BrandId");

                    b.Property<string>("Name");

                    b.Property<string>("Phone");

                    b.HasKey("Id");

                    b.HasIndex("BrandId");

                    b.HasIndex("Phone");

                    b.ToTable("Contact");
                });

            modelBuilder.Entity("Talneren.Loyalty.Processing.Domain.ContactSegment", b =>
                {
                    b.Property<Guid>("Id")
                        .ValueGeneratedOnAdd();

                    b.Property<bool>("All");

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

                    b.HasKey("Id");

                    b.HasIndex("Code")
                        .IsUnique();

                    b.ToTable("Product");
                });

            modelBuilder.Entity("Talneren.Loyalty.Processing.Domain.ProductSegment", b =>
                {
                    b.Property<Guid>("Id")
                        .ValueGeneratedOnAdd();

                    b.Property<bool>("All");

                    b.Property<string>("Name")
                        .IsRequired();

                    b.HasKey("Id");

                    b.ToTable("ProductSegment");
                });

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

            modelBuilder.Entity("Talneren.Loyalty.Processing.Domain.PromoCodePool", b =>
                {
                    b.Property<Guid>("Id")
                        .ValueGeneratedOnAdd();

                    b.Property<bool>("CanUseManyTimes");

                    b.HasKey("Id");

                    b.ToTable("PromoCodePool");
                });

            modelBuilder.Entity("Talneren.Loyalty.Processing.Domain.Promotion", b =>
                {
                    b.Property<Guid>("Id")
                        .ValueGeneratedOnAdd();

                    b.Property<string>("Description");

                    b.Property<bool>("IsActive");

                    b.Property<string>("Name")
                        .IsRequired();

                    b.Property<byte[]>("PaymentForms");

                    b.HasKey("Id");

                    b.ToTable("Promotion");
                });

            modelBuilder.Entity("Talneren.Loyalty.Processing.Domain.Purchase", b =>
                {
                    b.Property<Guid>("Id")
                        .ValueGeneratedOnAdd();

                    b.Property<double>("Amount");

                    b.Property<Guid?>("CashdeskId");

                    b.Property<Guid?>("ContactId");

                    b.Property<string>("CustomFields")
                        .HasColumnType("jsonb");

                    b.Property<DateTime>("Date");

                    b.Property<string>("ExternalId")
                        .IsRequired();

                    b.Property<string>("Number");

                    b.Property<int>("PaymentForm");

                    b.Property<DateTime>("ShipmentDate");

                    b.Property<Guid?>("ShopId");

                    b.Property<int>("Status");

                    b.HasKey("Id");

                    b.HasIndex("CashdeskId");

                    b.HasIndex("ContactId");

                    b.HasIndex("ExternalId");

                    b.HasIndex("ShopId");

                    b.ToTable("Purchase");
                });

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

            modelBuilder.Entity("Talneren.Loyalty.Processing.Domain.ShopSegment", b =>
                {
                    b.Property<Guid>("Id")
                        .ValueGeneratedOnAdd();

                    b.Property<bool>("All");

                    b.Property<string>("Name")
                        .IsRequired();

                    b.Property<Guid[]>("ShopIds");

                    b.HasKey("Id");

                    b.ToTable("ShopSegment");
                });

            modelBuilder.Entity("Talneren.Loyalty.Processing.Domain.BonusCharge", b =>
                {
                    b.HasOne("Talneren.Loyalty.Processing.Domain.Contact", "Contact")
                        .WithMany()
                        .HasForeignKey("ContactId")
                        .OnDelete(DeleteBehavior.Cascade);

                    b.HasOne("Talneren.Loyalty.Processing.Domain.Promotion", "Promotion")
                        .WithMany()
                        .HasForeignKey("PromotionId");

                    b.HasOne("Talneren.Loyalty.Processing.Domain.Purchase", "Purchase")
                        .WithMany()
                        .HasForeignKey("PurchaseId");

                    b.HasOne("Talneren.Loyalty.Processing.Domain.BonusType", "Type")
                        .WithMany()
                        .HasForeignKey("TypeId")
                        .OnDelete(DeleteBehavior.Cascade);
                });

            modelBuilder.Entity("Talneren.Loyalty.Processing.Domain.BonusExpense", b =>
                {
                    b.HasOne("Talneren.Loyalty.Processing.Domain.Contact", "Contact")
                        .WithMany()
                        .HasForeignKey("ContactId");

                    b.HasOne("Talneren.Loyalty.Processing.Domain.Purchase", "Purchase")
                        .WithMany()
                        .HasForeignKey("PurchaseId");

                    b.HasOne("Talneren.Loyalty.Processing.Domain.BonusType", "Type")
                        .WithMany()
                        .HasForeignKey("TypeId")
                        .OnDelete(DeleteBehavior.Cascade);
                });

            modelBuilder.Entity("Talneren.Loyalty.Processing.Domain.Card", b =>
                {
                    b.HasOne("Talneren.Loyalty.Processing.Domain.Contact", "Contact")
                        .WithMany()
                        .HasForeignKey("ContactId");
                });

            modelBuilder.Entity("Talneren.Loyalty.Processing.Domain.Contact", b =>
                {
                    b.HasOne("Talneren.Loyalty.Processing.Domain.Brand", "Brand")
                        .WithMany()
                        .HasForeignKey("BrandId");
                });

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

            modelBuilder.Entity("Talneren.Loyalty.Processing.Domain.Promotion", b =>
                {
                    b.OwnsOne("Talneren.Loyalty.Processing.Domain.Arbitration", "Arbitration", b1 =>
                        {
                            b1.Property<Guid>("PromotionId");

                            b1.Property<bool>("ExcludeAll");

                            b1.Property<Guid[]>("ExcludedPromos");

                            b1.Property<int>("Priority");

                            b1.HasKey("PromotionId");

                            b1.ToTable("Promotion");

                            b1.HasOne("Talneren.Loyalty.Processing.Domain.Promotion")
                                .WithOne("Arbitration")
                                .HasForeignKey("Talneren.Loyalty.Processing.Domain.Arbitration", "PromotionId")
                                .OnDelete(DeleteBehavior.Cascade);
                        });

                    b.OwnsMany("Talneren.Loyalty.Processing.Domain.Benefits.PurchaseBenefit", "Benefits", b1 =>
                        {
                            b1.Property<Guid>("Id")
                                .ValueGeneratedOnAdd();

                            b1.Property<Guid>("PromotionId");

                            b1.Property<int>("Type");

                            b1.HasKey("Id");

                            b1.HasIndex("PromotionId");

                            b1.ToTable("PurchaseBenefit");

                            b1.HasOne("Talneren.Loyalty.Processing.Domain.Promotion", "Promotion")
                                .WithMany("Benefits")
                                .HasForeignKey("PromotionId")
                                .OnDelete(DeleteBehavior.Cascade);

                            b1.OwnsOne("Talneren.Loyalty.Processing.Domain.Benefits.AllowBonusPaymentBenefit.AllowBonusPaymentParams", "AllowBonusPaymentParams", b2 =>
                                {
                                    b2.Property<Guid>("PurchaseBenefitId");

                                    b2.Property<Guid?>("BonusTypeId");

                                    b2.Property<int>("PercentFrom");

                                    b2.Property<int>("PercentTo");

                                    b2.Property<Guid?>("ProductSegmentId");

                                    b2.Property<int>("TargetType");

                                    b2.HasKey("PurchaseBenefitId");

                                    b2.HasIndex("BonusTypeId");

                                    b2.HasIndex("ProductSegmentId");

                                    b2.ToTable("PurchaseBenefit");

                                    b2.HasOne("Talneren.Loyalty.Processing.Domain.BonusType", "BonusType")
                                        .WithMany()
                                        .HasForeignKey("BonusTypeId");

                                    b2.HasOne("Talneren.Loyalty.Processing.Domain.ProductSegment", "ProductSegment")
                                        .WithMany()
                                        .HasForeignKey("ProductSegmentId");

                                    b2.HasOne("Talneren.Loyalty.Processing.Domain.Benefits.PurchaseBenefit")
                                        .WithOne("AllowBonusPaymentParams")
                                        .HasForeignKey("Talneren.Loyalty.Processing.Domain.Benefits.AllowBonusPaymentBenefit.AllowBonusPaymentParams", "PurchaseBenefitId")
                                        .OnDelete(DeleteBehavior.Cascade);
                                });

                            b1.OwnsOne("Talneren.Loyalty.Processing.Domain.Benefits.ChargeBonusBenefit.ChargeBonus", "ChargeBonus", b2 =>
                                {
                                    b2.Property<Guid>("PurchaseBenefitId");

                                    b2.Property<int>("Amount");

                                    b2.Property<int>("AmountType");

                                    b2.Property<Guid?>("BonusTypeId");

                                    b2.HasKey("PurchaseBenefitId");

                                    b2.HasIndex("BonusTypeId");

                                    b2.ToTable("PurchaseBenefit");

                                    b2.HasOne("Talneren.Loyalty.Processing.Domain.BonusType", "BonusType")
                                        .WithMany()
                                        .HasForeignKey("BonusTypeId");

                                    b2.HasOne("Talneren.Loyalty.Processing.Domain.Benefits.PurchaseBenefit")
                                        .WithOne("ChargeBonus")
                                        .HasForeignKey("Talneren.Loyalty.Processing.Domain.Benefits.ChargeBonusBenefit.ChargeBonus", "PurchaseBenefitId")
                                        .OnDelete(DeleteBehavior.Cascade);

                                    b2.OwnsOne("Talneren.Loyalty.Processing.Domain.Benefits.ChargeBonusBenefit.BonusActivation", "Activation", b3 =>
                                        {
                                            b3.Property<Guid>("ChargeBonusPurchaseBenefitId");

                                            b3.Property<int>("ActivateType");

                                            b3.Property<DateTime>("Date");

                                            b3.Property<int>("DateType");

                                            b3.HasKey("ChargeBonusPurchaseBenefitId");

                                            b3.ToTable("PurchaseBenefit");

                                            b3.HasOne("Talneren.Loyalty.Processing.Domain.Benefits.ChargeBonusBenefit.ChargeBonus")
                                                .WithOne("Activation")
                                                .HasForeignKey("Talneren.Loyalty.Processing.Domain.Benefits.ChargeBonusBenefit.BonusActivation", "ChargeBonusPurchaseBenefitId")
                                                .OnDelete(DeleteBehavior.Cascade);

                                            b3.OwnsOne("Talneren.Loyalty.Processing.Domain.Benefits.ChargeBonusBenefit.Period", "Period", b4 =>
                                                {
                                                    b4.Property<Guid>("BonusActivationChargeBonusPurchaseBenefitId");

                                                    b4.Property<int>("Duration");

                                                    b4.Property<int>("Type");

                                                    b4.HasKey("BonusActivationChargeBonusPurchaseBenefitId");

                                                    b4.ToTable("PurchaseBenefit");

                                                    b4.HasOne("Talneren.Loyalty.Processing.Domain.Benefits.ChargeBonusBenefit.BonusActivation")
                                                        .WithOne("Period")
                                                        .HasForeignKey("Talneren.Loyalty.Processing.Domain.Benefits.ChargeBonusBenefit.Period", "BonusActivationChargeBonusPurchaseBenefitId")
                                                        .OnDelete(DeleteBehavior.Cascade);
                                                });
                                        });

                                    b2.OwnsOne("Talneren.Loyalty.Processing.Domain.Benefits.ChargeBonusBenefit.BonusExpiration", "Expiration", b3 =>
                                        {
                                            b3.Property<Guid>("ChargeBonusPurchaseBenefitId");

                                            b3.Property<DateTime>("Date");

                                            b3.Property<int>("Type");

                                            b3.HasKey("ChargeBonusPurchaseBenefitId");

                                            b3.ToTable("PurchaseBenefit");

                                            b3.HasOne("Talneren.Loyalty.Processing.Domain.Benefits.ChargeBonusBenefit.ChargeBonus")
                                                .WithOne("Expiration")
                                                .HasForeignKey("Talneren.Loyalty.Processing.Domain.Benefits.ChargeBonusBenefit.BonusExpiration", "ChargeBonusPurchaseBenefitId")
                                                .OnDelete(DeleteBehavior.Cascade);

                                            b3.OwnsOne("Talneren.Loyalty.Processing.Domain.Benefits.ChargeBonusBenefit.Period", "Period", b4 =>
                                                {
                                                    b4.Property<Guid>("BonusExpirationChargeBonusPurchaseBenefitId");

                                                    b4.Property<int>("Duration");

                                                    b4.Property<int>("Type");

                                                    b4.HasKey("BonusExpirationChargeBonusPurchaseBenefitId");

                                                    b4.ToTable("PurchaseBenefit");

                                                    b4.HasOne("Talneren.Loyalty.Processing.Domain.Benefits.ChargeBonusBenefit.BonusExpiration")
                                                        .WithOne("Period")
                                                        .HasForeignKey("Talneren.Loyalty.Processing.Domain.Benefits.ChargeBonusBenefit.Period", "BonusExpirationChargeBonusPurchaseBenefitId")
                                                        .OnDelete(DeleteBehavior.Cascade);
                                                });
                                        });

                                    b2.OwnsOne("Talneren.Loyalty.Processing.Domain.Benefits.ChargeBonusBenefit.ConstCharge", "ConstCharge", b3 =>
                                        {
                                            b3.Property<Guid>("ChargeBonusPurchaseBenefitId");

                                            b3.Property<int>("Type");

                                            b3.HasKey("ChargeBonusPurchaseBenefitId");

                                            b3.ToTable("PurchaseBenefit");

                                            b3.HasOne("Talneren.Loyalty.Processing.Domain.Benefits.ChargeBonusBenefit.ChargeBonus")
                                                .WithOne("ConstCharge")
                                                .HasForeignKey("Talneren.Loyalty.Processing.Domain.Benefits.ChargeBonusBenefit.ConstCharge", "ChargeBonusPurchaseBenefitId")
                                                .OnDelete(DeleteBehavior.Cascade);
                                        });

                                    b2.OwnsOne("Talneren.Loyalty.Processing.Domain.Benefits.ChargeBonusBenefit.PercentCharge", "PercentCharge", b3 =>
                                        {
                                            b3.Property<Guid>("ChargeBonusPurchaseBenefitId");

                                            b3.Property<Guid?>("ProductSegmentId");

                                            b3.Property<int>("Type");

                                            b3.HasKey("ChargeBonusPurchaseBenefitId");

                                            b3.HasIndex("ProductSegmentId");

                                            b3.ToTable("PurchaseBenefit");

                                            b3.HasOne("Talneren.Loyalty.Processing.Domain.Benefits.ChargeBonusBenefit.ChargeBonus")
                                                .WithOne("PercentCharge")
                                                .HasForeignKey("Talneren.Loyalty.Processing.Domain.Benefits.ChargeBonusBenefit.PercentCharge", "ChargeBonusPurchaseBenefitId")
                                                .OnDelete(DeleteBehavior.Cascade);

                                            b3.HasOne("Talneren.Loyalty.Processing.Domain.ProductSegment", "ProductSegment")
                                                .WithMany()
                                                .HasForeignKey("ProductSegmentId");
                                        });
                                });

                            b1.OwnsMany("Talneren.Loyalty.Processing.Domain.Benefits.Conditions.BenefitCondition", "Conditions", b2 =>
                                {
                                    b2.Property<Guid>("Id")
                                        .ValueGeneratedOnAdd();

                                    b2.Property<double>("AmountFrom");

                                    b2.Property<double?>("AmountTo");

                                    b2.Property<Guid>("PurchaseBenefitId");

                                    b2.Property<Guid?>("SegmentId");

                                    b2.Property<int>("TargetType");

                                    b2.Property<int>("Type");

                                    b2.HasKey("Id");

                                    b2.HasIndex("PurchaseBenefitId");

                                    b2.HasIndex("SegmentId");

                                    b2.ToTable("BenefitCondition");

                                    b2.HasOne("Talneren.Loyalty.Processing.Domain.Benefits.PurchaseBenefit")
                                        .WithMany("Conditions")
                                        .HasForeignKey("PurchaseBenefitId")
                                        .OnDelete(DeleteBehavior.Cascade);

                                    b2.HasOne("Talneren.Loyalty.Processing.Domain.ProductSegment", "Segment")
                                        .WithMany()
                                        .HasForeignKey("SegmentId");
                                });

                            b1.OwnsOne("Talneren.Loyalty.Processing.Domain.Benefits.DiscountBenefit.Discount", "Discount", b2 =>
                                {
                                    b2.Property<Guid>("PurchaseBenefitId");

                                    b2.Property<double>("Amount");

                                    b2.Property<bool>("DistributeGiftAmount");

                                    b2.Property<int>("ProductQuantity");

                                    b2.Property<Guid?>("SegmentId");

                                    b2.Property<int>("TargetType");

                                    b2.HasKey("PurchaseBenefitId");

                                    b2.HasIndex("SegmentId");

                                    b2.ToTable("PurchaseBenefit");

                                    b2.HasOne("Talneren.Loyalty.Processing.Domain.Benefits.PurchaseBenefit")
                                        .WithOne("Discount")
                                        .HasForeignKey("Talneren.Loyalty.Processing.Domain.Benefits.DiscountBenefit.Discount", "PurchaseBenefitId")
                                        .OnDelete(DeleteBehavior.Cascade);

                                    b2.HasOne("Talneren.Loyalty.Processing.Domain.ProductSegment", "Segment")
                                        .WithMany()
                                        .HasForeignKey("SegmentId");
                                });
                        });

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

                    b.OwnsOne("Talneren.Loyalty.Processing.Domain.PromoValidityPeriod", "ValidityPeriod", b1 =>
                        {
                            b1.Property<Guid>("PromotionId");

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

                    b.OwnsMany("Talneren.Loyalty.Processing.Domain.ShopSegmentInPromotion", "ShopSegments", b1 =>
                        {
                            b1.Property<Guid>("PromotionId");

                            b1.Property<Guid>("ShopSegmentId");

                            b1.HasKey("PromotionId", "ShopSegmentId");

                            b1.HasIndex("ShopSegmentId");

                            b1.ToTable("ShopSegmentInPromotion");

                            b1.HasOne("Talneren.Loyalty.Processing.Domain.Promotion")
                                .WithMany("ShopSegments")
                                .HasForeignKey("PromotionId")
                                .OnDelete(DeleteBehavior.Cascade);

                            b1.HasOne("Talneren.Loyalty.Processing.Domain.ShopSegment", "ShopSegment")
                                .WithMany()
                                .HasForeignKey("ShopSegmentId")
                                .OnDelete(DeleteBehavior.Cascade);
                        });
                });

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

                    b.OwnsMany("Talneren.Loyalty.Processing.Domain.Payment", "Payments", b1 =>
                        {
                            b1.Property<Guid>("Id")
                                .ValueGeneratedOnAdd();

                            b1.Property<double>("Amount");

                            b1.Property<Guid?>("BonusTypeId");

                            b1.Property<Guid>("PurchaseId");

                            b1.Property<int>("Type");

                            b1.HasKey("Id");

                            b1.HasIndex("BonusTypeId");

                            b1.HasIndex("PurchaseId");

                            b1.ToTable("Payment");

                            b1.HasOne("Talneren.Loyalty.Processing.Domain.BonusType", "BonusType")
                                .WithMany()
                                .HasForeignKey("BonusTypeId");

                            b1.HasOne("Talneren.Loyalty.Processing.Domain.Purchase")
                                .WithMany("Payments")
                                .HasForeignKey("PurchaseId")
                                .OnDelete(DeleteBehavior.Cascade);
                        });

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

                    b.OwnsMany("Talneren.Loyalty.Processing.Domain.PurchaseProduct", "Products", b1 =>
                        {
                            b1.Property<Guid>("Id")
                                .ValueGeneratedOnAdd();

                            b1.Property<double>("Amount");

                            b1.Property<int>("Index");

                            b1.Property<double>("Price");

                            b1.Property<Guid>("ProductId");

                            b1.Property<Guid>("PurchaseId");

                            b1.Property<double>("Quantity");

                            b1.HasKey("Id");

                            b1.HasIndex("ProductId");

                            b1.HasIndex("PurchaseId");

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

            modelBuilder.Entity("Talneren.Loyalty.Processing.Domain.Refund", b =>
                {
                    b.HasOne("Talneren.Loyalty.Processing.Domain.Purchase", "Purchase")
                        .WithMany()
                        .HasForeignKey("PurchaseId");

                    b.HasOne("Talneren.Loyalty.Processing.Domain.Shop", "Shop")
                        .WithMany()
                        .HasForeignKey("ShopId");

                    b.OwnsMany("Talneren.Loyalty.Processing.Domain.RefundProduct", "Products", b1 =>
                        {
                            b1.Property<Guid>("Id")
                                .ValueGeneratedOnAdd();

                            b1.Property<double>("Amount");

                            b1.Property<int>("Index");

                            b1.Property<double>("Price");

                            b1.Property<Guid>("ProductId");

                            b1.Property<double>("Quantity");

                            b1.Property<Guid>("RefundId");

                            b1.HasKey("Id");

                            b1.HasIndex("ProductId");

                            b1.HasIndex("RefundId");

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
