using System;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Metadata;
using Microsoft.EntityFrameworkCore.Migrations;
using Npgsql.EntityFrameworkCore.PostgreSQL.Metadata;
using Talneren.Loyalty.Processing.Domain;

namespace Talneren.Loyalty.Processing.Storage.Migrations
{
    [DbContext(typeof(DbStorage))]
    [Migration("20190514105556_AddLoyaltySetting")]
    partial class AddLoyaltySetting
    {
        protected override void BuildTargetModel(ModelBuilder modelBuilder)
        {
#pragma warning disable 612, 618
            modelBuilder
                .HasAnnotation("Npgsql:ValueGenerationStrategy", NpgsqlValueGenerationStrategy.SerialColumn)
                .HasAnnotation("ProductVersion", "2.2.4-servicing-10062")
                .HasAnnotation("Relational:MaxIdentifierLength", 63);

            modelBuilder.Entity("Talneren.Loyalty.Processing.Domain.Account", b =>
                {
                    b.Property<Guid>("Id")
                        .ValueGeneratedOnAdd();

                    b.Property<string>("Number");

                    b.HasKey("Id");

                    b.ToTable("Account");
                });

            modelBuilder.Entity("Talneren.Loyalty.Processing.Domain.BonusCharge", b =>
                {
                    b.Property<Guid>("Id")
                        .ValueGeneratedOnAdd();

                    b.Property<Guid>("AccountId");

                    b.Property<double>("Amount");

                    b.Property<DateTime>("FinishDate");

                    b.Property<Guid?>("PromotionId");

                    b.Property<Guid?>("PurchaseId");

                    b.Property<DateTime>("StartDate");

                    b.HasKey("Id");

                    b.HasIndex("AccountId");

                    b.HasIndex("PromotionId");

                    b.HasIndex("PurchaseId");

                    b.ToTable("BonusCharge");
                });

            modelBuilder.Entity("Talneren.Loyalty.Processing.Domain.BonusExpense", b =>
                {
                    b.Property<Guid>("Id")
                        .ValueGeneratedOnAdd();

                    b.Property<Guid?>("AccountId");

                    b.Property<double>("Amount");

                    b.Property<DateTime>("Date");

                    b.HasKey("Id");

                    b.HasIndex("AccountId");

                    b.HasIndex("Date");

                    b.ToTable("BonusExpense");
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

            modelBuilder.Entity("Talneren.Loyalty.Processing.Domain.Contact", b =>
                {
                    b.Property<Guid>("Id")
                        .ValueGeneratedOnAdd();

                    b.Property<Guid?>("AccountId");

                    b.Property<string>("Name")
                        .IsRequired();

                    b.Property<string>("Phone");

                    b.HasKey("Id");

                    b.HasIndex("AccountId");

                    b.HasIndex("Phone");

                    b.ToTable("Contact");
                });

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

            modelBuilder.Entity("Talneren.Loyalty.Processing.Domain.LoyaltySetting", b =>
                {
                    b.Property<string>("Id")
                        .ValueGeneratedOnAdd();

                    b.Property<string>("Value");

                    b.HasKey("Id");

                    b.ToTable("Setting");

                    b.HasData(
                        new { Id = "BONUS_POINT_ACTIVATION_PERIOD", Value = "14" },
                        new { Id = "MONEY_TO_BONUS_POINT_RATIO", Value = "1.0" },
                        new { Id = "AVAILABLE_BONUSES_PERCENT", Value = "100" }
                    );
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

            modelBuilder.Entity("Talneren.Loyalty.Processing.Domain.Promotion", b =>
                {
                    b.Property<Guid>("Id")
                        .ValueGeneratedOnAdd();

                    b.Property<bool>("IsActive");

                    b.Property<string>("Name")
                        .IsRequired();

                    b.HasKey("Id");

                    b.ToTable("Promotion");
                });

            modelBuilder.Entity("Talneren.Loyalty.Processing.Domain.Purchase", b =>
                {
                    b.Property<Guid>("Id")
                        .ValueGeneratedOnAdd();

                    b.Property<Guid?>("ContactId");

                    b.Property<DateTime>("Date");

                    b.Property<string>("Number")
                        .IsRequired();

                    b.Property<Guid?>("ShopId");

                    b.HasKey("Id");

                    b.HasIndex("ContactId");

                    b.HasIndex("Number")
                        .IsUnique();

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

                    b.Property<string>("Description");

                    b.Property<string>("Name")
                        .IsRequired();

                    b.HasKey("Id");

                    b.HasIndex("Code")
                        .IsUnique();

                    b.ToTable("Shop");
                });

            modelBuilder.Entity("Talneren.Loyalty.Processing.Domain.BonusCharge", b =>
                {
                    b.HasOne("Talneren.Loyalty.Processing.Domain.Account", "Account")
                        .WithMany()
                        .HasForeignKey("AccountId")
                        .OnDelete(DeleteBehavior.Cascade);

                    b.HasOne("Talneren.Loyalty.Processing.Domain.Promotion", "Promotion")
                        .WithMany()
                        .HasForeignKey("PromotionId");

                    b.HasOne("Talneren.Loyalty.Processing.Domain.Purchase", "Purchase")
                        .WithMany()
                        .HasForeignKey("PurchaseId");
                });

            modelBuilder.Entity("Talneren.Loyalty.Processing.Domain.BonusExpense", b =>
                {
                    b.HasOne("Talneren.Loyalty.Processing.Domain.Account", "Account")
                        .WithMany()
                        .HasForeignKey("AccountId");
                });

            modelBuilder.Entity("Talneren.Loyalty.Processing.Domain.Card", b =>
                {
                    b.HasOne("Talneren.Loyalty.Processing.Domain.Contact", "Contact")
                        .WithMany()
                        .HasForeignKey("ContactId");
                });

            modelBuilder.Entity("Talneren.Loyalty.Processing.Domain.Contact", b =>
                {
                    b.HasOne("Talneren.Loyalty.Processing.Domain.Account", "Account")
                        .WithMany()
                        .HasForeignKey("AccountId");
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

                    b.OwnsMany("Talneren.Loyalty.Processing.Domain.ProductBenefit", "ProductBenefits", b1 =>
                        {
                            b1.Property<Guid>("PromotionId");

                            b1.Property<Guid>("Id");

                            b1.Property<Guid>("ProductSegmentId");

                            b1.Property<int>("Type");

                            b1.HasKey("PromotionId", "Id");

                            b1.HasIndex("ProductSegmentId");

                            b1.ToTable("ProductBenefit");

                            b1.HasOne("Talneren.Loyalty.Processing.Domain.ProductSegment", "ProductSegment")
                                .WithMany()
                                .HasForeignKey("ProductSegmentId")
                                .OnDelete(DeleteBehavior.Cascade);

                            b1.HasOne("Talneren.Loyalty.Processing.Domain.Promotion")
                                .WithMany("ProductBenefits")
                                .HasForeignKey("PromotionId")
                                .OnDelete(DeleteBehavior.Cascade);

                            b1.OwnsOne("Talneren.Loyalty.Processing.Domain.ChargeBonusParameters", "ChargeBonus", b2 =>
                                {
                                    b2.Property<Guid>("ProductBenefitPromotionId");

                                    b2.Property<Guid>("ProductBenefitId");

                                    b2.Property<int>("Amount");

                                    b2.Property<int>("Type");

                                    b2.HasKey("ProductBenefitPromotionId", "ProductBenefitId");

                                    b2.ToTable("ProductBenefit");

                                    b2.HasOne("Talneren.Loyalty.Processing.Domain.ProductBenefit")
                                        .WithOne("ChargeBonus")
                                        .HasForeignKey("Talneren.Loyalty.Processing.Domain.ChargeBonusParameters", "ProductBenefitPromotionId", "ProductBenefitId")
                                        .OnDelete(DeleteBehavior.Cascade);

                                    b2.OwnsOne("Talneren.Loyalty.Processing.Domain.ChargeBonusValidity", "Validity", b3 =>
                                        {
                                            b3.Property<Guid>("ChargeBonusParametersProductBenefitPromotionId");

                                            b3.Property<Guid>("ChargeBonusParametersProductBenefitId");

                                            b3.Property<int>("Validity");

                                            b3.Property<int>("ValidityType");

                                            b3.HasKey("ChargeBonusParametersProductBenefitPromotionId", "ChargeBonusParametersProductBenefitId");

                                            b3.ToTable("ProductBenefit");

                                            b3.HasOne("Talneren.Loyalty.Processing.Domain.ChargeBonusParameters")
                                                .WithOne("Validity")
                                                .HasForeignKey("Talneren.Loyalty.Processing.Domain.ChargeBonusValidity", "ChargeBonusParametersProductBenefitPromotionId", "ChargeBonusParametersProductBenefitId")
                                                .OnDelete(DeleteBehavior.Cascade);
                                        });
                                });

                            b1.OwnsOne("Talneren.Loyalty.Processing.Domain.Discount", "Discount", b2 =>
                                {
                                    b2.Property<Guid>("ProductBenefitPromotionId");

                                    b2.Property<Guid>("ProductBenefitId");

                                    b2.Property<int>("Percent");

                                    b2.HasKey("ProductBenefitPromotionId", "ProductBenefitId");

                                    b2.ToTable("ProductBenefit");

                                    b2.HasOne("Talneren.Loyalty.Processing.Domain.ProductBenefit")
                                        .WithOne("Discount")
                                        .HasForeignKey("Talneren.Loyalty.Processing.Domain.Discount", "ProductBenefitPromotionId", "ProductBenefitId")
                                        .OnDelete(DeleteBehavior.Cascade);
                                });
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

                    b.OwnsMany("Talneren.Loyalty.Processing.Domain.PurchaseBenefit", "PurchaseBenefits", b1 =>
                        {
                            b1.Property<Guid>("PromotionId");

                            b1.Property<Guid>("Id");

                            b1.Property<int>("Type");

                            b1.HasKey("PromotionId", "Id");

                            b1.ToTable("PurchaseBenefit");

                            b1.HasOne("Talneren.Loyalty.Processing.Domain.Promotion")
                                .WithMany("PurchaseBenefits")
                                .HasForeignKey("PromotionId")
                                .OnDelete(DeleteBehavior.Cascade);

                            b1.OwnsOne("Talneren.Loyalty.Processing.Domain.PurchaseAmountCondition", "AmountCondition", b2 =>
                                {
                                    b2.Property<Guid>("PurchaseBenefitPromotionId");

                                    b2.Property<Guid>("PurchaseBenefitId");

                                    b2.Property<double>("AmountFrom");

                                    b2.Property<double>("AmountTo");

                                    b2.HasKey("PurchaseBenefitPromotionId", "PurchaseBenefitId");

                                    b2.ToTable("PurchaseBenefit");

                                    b2.HasOne("Talneren.Loyalty.Processing.Domain.PurchaseBenefit")
                                        .WithOne("AmountCondition")
                                        .HasForeignKey("Talneren.Loyalty.Processing.Domain.PurchaseAmountCondition", "PurchaseBenefitPromotionId", "PurchaseBenefitId")
                                        .OnDelete(DeleteBehavior.Cascade);
                                });

                            b1.OwnsOne("Talneren.Loyalty.Processing.Domain.ChargeBonusParameters", "ChargeBonus", b2 =>
                                {
                                    b2.Property<Guid>("PurchaseBenefitPromotionId");

                                    b2.Property<Guid>("PurchaseBenefitId");

                                    b2.Property<int>("Amount");

                                    b2.Property<int>("Type");

                                    b2.HasKey("PurchaseBenefitPromotionId", "PurchaseBenefitId");

                                    b2.ToTable("PurchaseBenefit");

                                    b2.HasOne("Talneren.Loyalty.Processing.Domain.PurchaseBenefit")
                                        .WithOne("ChargeBonus")
                                        .HasForeignKey("Talneren.Loyalty.Processing.Domain.ChargeBonusParameters", "PurchaseBenefitPromotionId", "PurchaseBenefitId")
                                        .OnDelete(DeleteBehavior.Cascade);

                                    b2.OwnsOne("Talneren.Loyalty.Processing.Domain.ChargeBonusValidity", "Validity", b3 =>
                                        {
                                            b3.Property<Guid>("ChargeBonusParametersPurchaseBenefitPromotionId");

                                            b3.Property<Guid>("ChargeBonusParametersPurchaseBenefitId");

                                            b3.Property<int>("Validity");

                                            b3.Property<int>("ValidityType");

                                            b3.HasKey("ChargeBonusParametersPurchaseBenefitPromotionId", "ChargeBonusParametersPurchaseBenefitId");

                                            b3.ToTable("PurchaseBenefit");

                                            b3.HasOne("Talneren.Loyalty.Processing.Domain.ChargeBonusParameters")
                                                .WithOne("Validity")
                                                .HasForeignKey("Talneren.Loyalty.Processing.Domain.ChargeBonusValidity", "ChargeBonusParametersPurchaseBenefitPromotionId", "ChargeBonusParametersPurchaseBenefitId")
                                                .OnDelete(DeleteBehavior.Cascade);
                                        });
                                });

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

            modelBuilder.Entity("Talneren.Loyalty.Processing.Domain.Purchase", b =>
                {
                    b.HasOne("Talneren.Loyalty.Processing.Domain.Contact", "Contact")
                        .WithMany()
                        .HasForeignKey("ContactId");

                    b.HasOne("Talneren.Loyalty.Processing.Domain.Shop", "Shop")
                        .WithMany()
                        .HasForeignKey("ShopId");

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

                    b.OwnsMany("Talneren.Loyalty.Processing.Domain.PurchaseProduct", "Products", b1 =>
                        {
                            b1.Property<Guid>("PurchaseId");

                            b1.Property<Guid>("Id");

                            b1.Property<double>("Amount");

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
