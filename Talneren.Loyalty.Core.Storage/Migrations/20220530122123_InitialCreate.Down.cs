/*
 * Rolls the database back past the initial migration by dropping its tables one at a time through
 * the EF Core migration builder. Each call becomes a DROP TABLE statement for the configured
 * provider, and the statements run in the listed order. That order is what lets the rollback
 * succeed: where foreign keys are enforced, a table cannot be dropped while another remaining
 * table still refers to it.
 */
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace Talneren.Loyalty.Core.Storage.Migrations
{
    public partial class InitialCreate : Migration
    {
        /// <summary>
        /// EF Core runs this when the migration is reverted, for example when the database is
        /// updated to an earlier migration. Nothing is copied first, so every row in these tables
        /// is lost.
        /// </summary>
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // Dropping starts here. If an edit moves a table's drop above the drop of a table that
            // refers to it, a database that enforces foreign keys will reject the statement.
            migrationBuilder.DropTable(
                name: "BenefitCondition");

            migrationBuilder.DropTable(
                name: "BonusCharge");

            migrationBuilder.DropTable(
                name: "BonusExpense");

            migrationBuilder.DropTable(
                name: "Card");

            migrationBuilder.DropTable(
                name: "Contact_ExternalIds");

            migrationBuilder.DropTable(
                name: "ContactEvent");

            migrationBuilder.DropTable(
                name: "ContactInSegment");

            migrationBuilder.DropTable(
                name: "ContactSegmentInPromotion");

            migrationBuilder.DropTable(
                name: "EmailBlackList");

            migrationBuilder.DropTable(
                name: "EventLog");

            migrationBuilder.DropTable(
                name: "Payment");

            migrationBuilder.DropTable(
                name: "PhoneBlackList");

            migrationBuilder.DropTable(
                name: "ProductInSegment");

            migrationBuilder.DropTable(
                name: "ProductPrice");

            migrationBuilder.DropTable(
                name: "PromoCodeInPurchase");

            migrationBuilder.DropTable(
                name: "PromoCodePoolInPromotion");

            migrationBuilder.DropTable(
                name: "PurchaseProduct");

            migrationBuilder.DropTable(
                name: "RefundProduct");

            migrationBuilder.DropTable(
                name: "ShopInPromotion");

            migrationBuilder.DropTable(
                name: "ShopSegmentInPromotion");

            migrationBuilder.DropTable(
                name: "Subscription");

            // From here on, the drops reach tables that the earlier-dropped tables may refer to.
            // Keep them after the first group when editing this list.
            migrationBuilder.DropTable(
                name: "PurchaseBenefit");

            migrationBuilder.DropTable(
                name: "ContactEventType");

            migrationBuilder.DropTable(
                name: "ContactSegment");

            migrationBuilder.DropTable(
                name: "PromoCode");

            migrationBuilder.DropTable(
                name: "Product");

            migrationBuilder.DropTable(
                name: "Refund");

            migrationBuilder.DropTable(
                name: "ShopSegment");

            migrationBuilder.DropTable(
                name: "SubscriptionType");

            migrationBuilder.DropTable(
                name: "UnsubscribeReason");

            migrationBuilder.DropTable(
                name: "BonusType");

            migrationBuilder.DropTable(
                name: "PriceList");

            migrationBuilder.DropTable(
                name: "ProductSegment");

            migrationBuilder.DropTable(
                name: "Promotion");

            migrationBuilder.DropTable(
                name: "PromoCodePool");

            migrationBuilder.DropTable(
                name: "Purchase");

            migrationBuilder.DropTable(
                name: "PromoGroup");

            migrationBuilder.DropTable(
                name: "Cashdesk");

            migrationBuilder.DropTable(
                name: "Contact");

            migrationBuilder.DropTable(
                name: "Brand");

            // Shop is dropped last, after every table listed above it has been removed.
            migrationBuilder.DropTable(
                name: "Shop");
        }
    }
}
