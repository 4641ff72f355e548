using System;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
using Npgsql.EntityFrameworkCore.PostgreSQL.Metadata;

namespace Talneren.Loyalty.PersonalArea.Storage.Migrations
{
    [DbContext(typeof(DbStorage))]
    [Migration("20190710081112_AddUnsubscribeReason")]
    partial class AddUnsubscribeReason
    {
        protected override void BuildTargetModel(ModelBuilder modelBuilder)
        {
            modelBuilder
                .HasAnnotation("Npgsql:ValueGenerationStrategy", NpgsqlValueGenerationStrategy.SerialColumn)
                .HasAnnotation("ProductVersion", "2.2.4-servicing-10062")
                .HasAnnotation("Relational:MaxIdentifierLength", 63);

            modelBuilder.Entity("Talneren.Loyalty.PersonalArea.Application.Settings.SettingsItem", b =>
                {
                    b.Property<string>("Id")
                        .ValueGeneratedOnAdd();

                    b.Property<string>("Value");

                    b.HasKey("Id");

                    b.ToTable("Setting");

                    b.HasData(
                        new { Id = "PERSONAL_AREA_SMS_SENDER_NAME", Value = "TALNEREN" },
                        new { Id = "PERSONAL_AREA_SMS_TEMPLATE", Value = "Код подтверждения операции: [#Code#]." }
                    );
                });

            modelBuilder.Entity("Talneren.Loyalty.PersonalArea.Domain.BonusCharge", b =>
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

                    b.HasIndex("ContactId");

                    b.HasIndex("PromotionId");

                    b.HasIndex("PurchaseId");

                    b.ToTable("BonusCharge");
                });

            modelBuilder.Entity("Talneren.Loyalty.PersonalArea.Domain.BonusExpense", b =>
                {
                    b.Property<Guid>("Id")
                        .ValueGeneratedOnAdd();

                    b.Property<double>("Amount");

                    b.Property<Guid?>("ContactId");

                    b.Property<DateTime>("Date");

                    b.HasKey("Id");

                    b.HasIndex("ContactId");

                    b.HasIndex("Date");

                    b.ToTable("BonusExpense");
                });

            modelBuilder.Entity("Talneren.Loyalty.PersonalArea.Domain.Card", b =>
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

            modelBuilder.Entity("Talneren.Loyalty.PersonalArea.Domain.Contact", b =>
                {
                    b.Property<Guid>("Id")
                        .ValueGeneratedOnAdd();

                    b.Property<DateTime?>("Birthday");

                    b.Property<string>("Code");

                    b.Property<string>("CustomFields")
                        .HasColumnType("jsonb");

                    b.Property<string>("Email");

                    b.Property<string>("ExternalId");

                    b.Property<int?>("Gender");

                    b.Property<string>("Phone");

                    b.Property<bool>("PhoneConfirmed");

                    b.Property<DateTime?>("RegistrationDate");

                    b.Property<Guid?>("RegistrationPlaceId");

                    b.HasKey("Id");

                    b.HasIndex("ExternalId");

                    b.HasIndex("Phone");

                    b.HasIndex("RegistrationPlaceId");

                    b.ToTable("Contact");
                });

            modelBuilder.Entity("Talneren.Loyalty.PersonalArea.Domain.Product", b =>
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

            modelBuilder.Entity("Talneren.Loyalty.PersonalArea.Domain.Promotion", b =>
                {
                    b.Property<Guid>("Id")
                        .ValueGeneratedOnAdd();

                    b.Property<string>("Description");

                    b.Property<string>("Name")
                        .IsRequired();

                    b.HasKey("Id");

                    b.ToTable("Promotion");
                });

            modelBuilder.Entity("Talneren.Loyalty.PersonalArea.Domain.Purchase", b =>
                {
                    b.Property<Guid>("Id")
                        .ValueGeneratedOnAdd();

                    b.Property<Guid?>("ContactId");

                    b.Property<DateTime>("Date");

                    b.Property<string>("ExternalId")
                        .IsRequired();

                    b.Property<string>("Number");

                    b.Property<Guid?>("ShopId");

                    b.HasKey("Id");

                    b.HasIndex("ContactId");

                    b.HasIndex("ExternalId");

                    b.HasIndex("ShopId");

                    b.ToTable("Purchase");
                });

            modelBuilder.Entity("Talneren.Loyalty.PersonalArea.Domain.Shop", b =>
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

            modelBuilder.Entity("Talneren.Loyalty.PersonalArea.Domain.BonusCharge", b =>
                {
                    b.HasOne("Talneren.Loyalty.PersonalArea.Domain.Contact", "Contact")
                        .WithMany()
                        .HasForeignKey("ContactId")
                        .OnDelete(DeleteBehavior.Cascade);

                    b.HasOne("Talneren.Loyalty.PersonalArea.Domain.Promotion", "Promotion")
                        .WithMany()
                        .HasForeignKey("PromotionId");

                    b.HasOne("Talneren.Loyalty.PersonalArea.Domain.Purchase", "Purchase")
                        .WithMany()
                        .HasForeignKey("PurchaseId");
                });

            modelBuilder.Entity("Talneren.Loyalty.PersonalArea.Domain.BonusExpense", b =>
                {
                    b.HasOne("Talneren.Loyalty.PersonalArea.Domain.Contact", "Contact")
                        .WithMany()
                        .HasForeignKey("ContactId");
                });

            modelBuilder.Entity("Talneren.Loyalty.PersonalArea.Domain.Card", b =>
                {
                    b.HasOne("Talneren.Loyalty.PersonalArea.Domain.Contact", "Contact")
                        .WithMany()
                        .HasForeignKey("ContactId");
                });

            modelBuilder.Entity("Talneren.Loyalty.PersonalArea.Domain.Contact", b =>
                {
                    b.HasOne("Talneren.Loyalty.PersonalArea.Domain.Shop", "RegistrationPlace")
                        .WithMany()
                        .HasForeignKey("RegistrationPlaceId");

                    b.OwnsOne("Talneren.Loyalty.PersonalArea.Domain.ContactAddress", "Address", b1 =>
                        {
                            b1.Property<Guid>("ContactId");

                            b1.Property<string>("Address");

                            b1.Property<string>("City");

                            b1.Property<string>("Country");

                            b1.HasKey("ContactId");

                            b1.ToTable("Contact");

                            b1.HasOne("Talneren.Loyalty.PersonalArea.Domain.Contact")
                                .WithOne("Address")
                                .HasForeignKey("Talneren.Loyalty.PersonalArea.Domain.ContactAddress", "ContactId")
                                .OnDelete(DeleteBehavior.Cascade);
                        });

                    b.OwnsOne("Talneren.Loyalty.PersonalArea.Domain.Name", "Name", b1 =>
                        {
                            b1.Property<Guid>("ContactId");

                            b1.Property<string>("FirstName");

                            b1.Property<string>("MiddleName");

                            b1.Property<string>("Surname");

                            b1.HasKey("ContactId");

                            b1.ToTable("Contact");

                            b1.HasOne("Talneren.Loyalty.PersonalArea.Domain.Contact")
                                .WithOne("Name")
                                .HasForeignKey("Talneren.Loyalty.PersonalArea.Domain.Name", "ContactId")
                                .OnDelete(DeleteBehavior.Cascade);
                        });

                    b.OwnsMany("Talneren.Loyalty.PersonalArea.Domain.Subscription", "Subscriptions", b1 =>
                        {
                            b1.Property<Guid>("ContactId");

                            b1.Property<Guid>("Id");

                            b1.Property<string>("Category");

                            b1.Property<int>("Channel");

                            b1.Property<int?>("Reason");

                            b1.Property<string>("Source");

                            b1.Property<int>("Status");

                            b1.Property<int>("Type");

                            b1.HasKey("ContactId", "Id");

                            b1.ToTable("Subscription");

                            b1.HasOne("Talneren.Loyalty.PersonalArea.Domain.Contact")
                                .WithMany("Subscriptions")
                                .HasForeignKey("ContactId")
                                .OnDelete(DeleteBehavior.Cascade);
                        });
                });

            modelBuilder.Entity("Talneren.Loyalty.PersonalArea.Domain.Purchase", b =>
                {
                    b.HasOne("Talneren.Loyalty.PersonalArea.Domain.Contact", "Contact")
                        .WithMany()
                        .HasForeignKey("ContactId");

                    b.HasOne("Talneren.Loyalty.PersonalArea.Domain.Shop", "Shop")
                        .WithMany()
                        .HasForeignKey("ShopId");

                    b.OwnsMany("Talneren.Loyalty.PersonalArea.Domain.Payment", "Payments", b1 =>
                        {
                            b1.Property<Guid>("PurchaseId");

                            b1.Property<Guid>("Id");

                            b1.Property<double>("Amount");

                            b1.Property<int>("Type");

                            b1.HasKey("PurchaseId", "Id");

                            b1.ToTable("Payment");

                            b1.HasOne("Talneren.Loyalty.PersonalArea.Domain.Purchase")
                                .WithMany("Payments")
                                .HasForeignKey("PurchaseId")
                                .OnDelete(DeleteBehavior.Cascade);
                        });

                    b.OwnsMany("Talneren.Loyalty.PersonalArea.Domain.PurchaseProduct", "Products", b1 =>
                        {
                            b1.Property<Guid>("PurchaseId");

                            b1.Property<Guid>("Id");

                            b1.Property<double>("Amount");

                            b1.Property<int>("Index");

                            b1.Property<Guid>("ProductId");

                            b1.Property<double>("Quantity");

                            b1.HasKey("PurchaseId", "Id");

                            b1.HasIndex("ProductId");

                            b1.ToTable("PurchaseProduct");

                            b1.HasOne("Talneren.Loyalty.PersonalArea.Domain.Product", "Product")
                                .WithMany()
                                .HasForeignKey("ProductId")
                                .OnDelete(DeleteBehavior.Cascade);

                            b1.HasOne("Talneren.Loyalty.PersonalArea.Domain.Purchase")
                                .WithMany("Products")
                                .HasForeignKey("PurchaseId")
                                .OnDelete(DeleteBehavior.Cascade);
                        });
                });
#pragma warning restore 612, 618
        }
    }
}
