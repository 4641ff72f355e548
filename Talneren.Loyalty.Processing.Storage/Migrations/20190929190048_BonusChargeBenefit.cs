/*
 * Entity Framework Core migration whose Up step creates two link tables. One ties promotions to
 * contact segments and the other ties promotions to promo-code pools. Each table's primary key is
 * the pair of ids, so a link can exist only once. Both foreign keys in each table cascade, so
 * deleting a promotion, segment or pool also removes its link rows. The Promotion, ContactSegment
 * and PromoCodePool tables must already exist when Up runs.
 */
using System;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
#nullable disable
namespace Talneren.Loyalty.Processing.Storage.Migrations
{
    [DbContext(typeof(DbStorage))]
    [Migration("20190929190048_BonusChargeBenefit")]
    public partial class Init : Migration
    {
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            migrationBuilder.CreateTable(
                name: "ContactSegmentInPromotion",
                columns: table => new
                {
                    PromotionId = table.Column<Guid>(nullable: false),
                    ContactSegmentId = table.Column<Guid>(nullable: false)
                },
                constraints: table =>
                {
                    // The key starts with PromotionId, so its index also serves lookups of all
                    // segments for one promotion. Inserting the same pair twice violates the key.
                    table.PrimaryKey("PK_ContactSegmentInPromotion", x => new { x.PromotionId, x.ContactSegmentId });
                    // Cascade: deleting a contact segment removes its links to every promotion.
                    table.ForeignKey(
                        name: "FK_ContactSegmentInPromotion_ContactSegment_ContactSegmentId",
                        column: x => x.ContactSegmentId,
                        principalTable: "ContactSegment",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Cascade);
                    table.ForeignKey(
                        name: "FK_ContactSegmentInPromotion_Promotion_PromotionId",
                        column: x => x.PromotionId,
                        principalTable: "Promotion",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Cascade);
                });

            migrationBuilder.CreateTable(
                name: "PromoCodePoolInPromotion",
                columns: table => new
                {
                    PromotionId = table.Column<Guid>(nullable: false),
                    PoolId = table.Column<Guid>(nullable: false)
                },
                constraints: table =>
                {
                    // Same rule for pools: each (PromotionId, PoolId) pair is unique, and the
                    // index leads with the promotion.
                    table.PrimaryKey("PK_PromoCodePoolInPromotion", x => new { x.PromotionId, x.PoolId });
                    table.ForeignKey(
                        name: "FK_PromoCodePoolInPromotion_PromoCodePool_PoolId",
                        column: x => x.PoolId,
                        principalTable: "PromoCodePool",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Cascade);
                    // Deleting a promotion removes its pool links, just as the segment links above
                    // are removed.
                    table.ForeignKey(
                        name: "FK_PromoCodePoolInPromotion_Promotion_PromotionId",
                        column: x => x.PromotionId,
                        principalTable: "Promotion",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Cascade);
                });
        }
    }
}
