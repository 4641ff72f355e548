/*
 * Creates the PurchaseBenefit table in PostgreSQL as an Entity Framework Core migration bound to
 * the DbStorage context. The table holds one row per benefit of a promotion. Its columns come in
 * groups: audit fields, an optional card filter, four text, eight decimal and eight integer free
 * fields, and prefixed groups of discount, bonus-charge and bonus-payment parameters. Foreign keys
 * link rows to Promotion and to ProductSegment, so both of those tables must already exist when
 * this step runs.
 */
using System;
using Microsoft.EntityFrameworkCore.Metadata;
using Microsoft.EntityFrameworkCore.Storage.ValueConversion;
using Microsoft.EntityFrameworkCore.Migrations;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Npgsql.EntityFrameworkCore.PostgreSQL.Metadata;
using Talneren.Loyalty.Processing.Storage.Common;

namespace Talneren.Loyalty.Processing.Storage.Migrations
{
    [DbContext(typeof(DbStorage))]
    [Migration("20190929190048_BonusChargeBenefit")]
    public partial class Init : Migration
    {
        /// <summary>
        /// Applying the migration runs this method, which issues a single CreateTable call.
        /// Columns, key and foreign keys are all declared inside that one call.
        /// </summary>
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // Id is a bigint with the SerialColumn strategy, so PostgreSQL fills it from a
            // sequence. The four FreeText columns are the only non-nullable text columns:
            // inserting null fails, and strings over 25 characters are rejected. numeric(20,4)
            // allows 16 integer digits and 4 decimals. numeric(6,4) allows only 2 integer digits,
            // so 12.5 fits but 100 overflows. Every prefixed parameter column is nullable, so a
            // row can leave any group empty.
            migrationBuilder.CreateTable(
                name: "PurchaseBenefit",
                columns: table => new
                {
                    Id = table.Column<long>(type: "bigint", nullable: false)
                        .Annotation("Npgsql:ValueGenerationStrategy", NpgsqlValueGenerationStrategy.SerialColumn),
                    PromotionId = table.Column<int>(type: "integer", nullable: false),
                    ProductSegmentId = table.Column<int>(type: "integer", nullable: true),
                    CreatedBy = table.Column<int>(type: "integer", nullable: false),
                    ModifiedBy = table.Column<int>(type: "integer", nullable: false),
                    CreatedDate = table.Column<DateTime>(type: "timestamp without time zone", nullable: false),
                    ModifiedDate = table.Column<DateTime>(type: "timestamp without time zone", nullable: false),
                    CardType = table.Column<int>(type: "integer", nullable: true),
                    CardActivityEvent = table.Column<int>(type: "integer", nullable: true),
                    FreeText1 = table.Column<string>(type: "character varying(25)", maxLength: 25, nullable: false),
                    FreeText2 = table.Column<string>(type: "character varying(25)", maxLength: 25, nullable: false),
                    FreeText3 = table.Column<string>(type: "character varying(25)", maxLength: 25, nullable: false),
                    FreeText4 = table.Column<string>(type: "character varying(25)", maxLength: 25, nullable: false),
                    FreeDecimal1 = table.Column<decimal>(type: "numeric(20,4)", nullable: true),
                    FreeDecimal2 = table.Column<decimal>(type: "numeric(20,4)", nullable: true),
                    FreeDecimal3 = table.Column<decimal>(type: "numeric(20,4)", nullable: true),
                    FreeDecimal4 = table.Column<decimal>(type: "numeric(20,4)", nullable: true),
                    FreeDecimal5 = table.Column<decimal>(type: "numeric(20,4)", nullable: true),
                    FreeDecimal6 = table.Column<decimal>(type: "numeric(20,4)", nullable: true),
                    FreeDecimal7 = table.Column<decimal>(type: "numeric(20,4)", nullable: true),
                    FreeDecimal8 = table.Column<decimal>(type: "numeric(20,4)", nullable: true),
                    FreeInt1 = table.Column<int>(type: "integer", nullable: true),
                    FreeInt2 = table.Column<int>(type: "integer", nullable: true),
                    FreeInt3 = table.Column<int>(type: "integer", nullable: true),
                    FreeInt4 = table.Column<int>(type: "integer", nullable: true),
                    FreeInt5 = table.Column<int>(type: "integer", nullable: true),
                    FreeInt6 = table.Column<int>(type: "integer", nullable: true),
                    FreeInt7 = table.Column<int>(type: "integer", nullable: true),
                    FreeInt8 = table.Column<int>(type: "integer", nullable: true),
                    Discount_SegmentId = table.Column<int>(type: "integer", nullable: true),
                    Discount_DiscountPercentage = table.Column<decimal>(type: "numeric(6,4)", nullable: true),
                    ChargeBonus_PercentCharge_ProductSegmentId = table.Column<int>(type: "integer", nullable: true),
                    ChargeBonus_PercentCharge_Percent = table.Column<decimal>(type: "numeric(6,4)", nullable: true),
                    ChargeBonus_ConstCharge_ForEveryMoney_ProductSegmentId = table.Column<int>(type: "integer", nullable: true),
                    ChargeBonus_ConstCharge_ForEveryMoney_Forevery = table.Column<int>(type: "integer", nullable: true),
                    ChargeBonus_ConstCharge_ForEveryMoney_BonusAmount = table.Column<int>(type: "integer", nullable: true),
                    AllowBonusPaymentParams_ProductSegmentId = table.Column<int>(type: "integer", nullable: true),
                    AllowBonusPaymentParams_AllowedPortion = table.Column<decimal>(type: "numeric(6,4)", nullable: true)
                },
                constraints: table =>
                {
                    // The key is composite with PromotionId first. Its index therefore also serves
                    // lookups by promotion alone. Id still comes from its own sequence, so its
                    // values differ across promotions as well.
                    table.PrimaryKey("PK_PurchaseBenefit", x => new { x.PromotionId, x.Id });
                    // PostgreSQL limits identifiers to 63 characters, and the generated name is
                    // cut and ends in "~". Restrict makes deleting a ProductSegment fail while any
                    // row still points to it here. A null in the column is not checked against
                    // ProductSegment.
                    table.ForeignKey(
                        name: "FK_PurchaseBenefit_ProductSegment_AllowBonusPaymentParams_Prod~",
                        column: x => x.AllowBonusPaymentParams_ProductSegmentId,
                        principalTable: "ProductSegment",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Restrict);
                    // The same Restrict rule applies to the segment used by the fixed
                    // bonus-per-amount charge. Its name is truncated for the same length limit.
                    table.ForeignKey(
                        name: "FK_PurchaseBenefit_ProductSegment_ChargeBonus_ConstCharge_ForE~",
                        column: x => x.ChargeBonus_ConstCharge_ForEveryMoney_ProductSegmentId,
                        principalTable: "ProductSegment",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Restrict);
                    // This key guards the segment used by the percentage bonus charge. Like the
                    // two keys above, it blocks deleting a segment that is still referenced.
                    table.ForeignKey(
                        name: "FK_PurchaseBenefit_ProductSegment_ChargeBonus_PercentCharge_Pr~",
                        column: x => x.ChargeBonus_PercentCharge_ProductSegmentId,
                        principalTable: "ProductSegment",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Restrict);
                    table.ForeignKey(
                        name: "FK_PurchaseBenefit_ProductSegment_Discount_SegmentId",
                        column: x => x.Discount_SegmentId,
                        principalTable: "ProductSegment",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Restrict);
                    // Unlike the four segment keys, this one cascades. Deleting a Promotion
                    // removes all its PurchaseBenefit rows instead of failing. PromotionId is part
                    // of the primary key and not nullable, so every row must reference an existing
                    // promotion.
                    table.ForeignKey(
                        name: "FK_PurchaseBenefit_Promotion_PromotionId",
                        column: x => x.PromotionId,
                        principalTable: "Promotion",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Cascade);
                });
        }
    }
}
