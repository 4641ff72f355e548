/*
 * Reverts the ItemSource schema change by detaching twenty-four loyalty tables from an ItemSource
 * table, removing that table, and then removing the CoreSourceId, CreatedOn and ModifiedOn columns
 * from each of those tables. Entity Framework Core calls Down with a MigrationBuilder that only
 * records operations. Those operations are turned into SQL and executed afterwards, in the order
 * they were added. The work falls into three phases: foreign keys first, then the ItemSource table
 * and the CoreSourceId indexes, and the columns last. Each step is ordered so that nothing is
 * removed while another object still refers to it.
 */
using Microsoft.EntityFrameworkCore.Migrations;

namespace Talneren.Loyalty.Core.Storage.Migrations {
  public partial class AddItemSource : Migration {
    /// <summary>
    /// Entity Framework Core runs Down when this migration is reverted. Every call below only
    /// queues an operation, so a bad name or a blocked drop shows up when the queued SQL runs, not
    /// when the call is made. All data held in the dropped table and columns is lost, because this
    /// method keeps none of those values anywhere.
    /// </summary>
    protected override void Down(MigrationBuilder migrationBuilder) {
      // Each of the twenty-four foreign keys named FK_<table>_ItemSource_CoreSourceId links that
      // table's CoreSourceId to ItemSource. They must all be removed before ItemSource is dropped,
      // because relational databases generally refuse to drop a table that other tables still
      // reference. Their order among themselves does not matter; what matters is that all of them
      // come before the DropTable.
      migrationBuilder.DropForeignKey(
          name: "FK_BonusCharge_ItemSource_CoreSourceId",
          table: "BonusCharge");

      migrationBuilder.DropForeignKey(
          name: "FK_BonusExpense_ItemSource_CoreSourceId",
          table: "BonusExpense");

      migrationBuilder.DropForeignKey(
          name: "FK_BonusType_ItemSource_CoreSourceId",
          table: "BonusType");

      migrationBuilder.DropForeignKey(
          name: "FK_Brand_ItemSource_CoreSourceId",
          table: "Brand");

      migrationBuilder.DropForeignKey(
          name: "FK_Card_ItemSource_CoreSourceId",
          table: "Card");

      migrationBuilder.DropForeignKey(
          name: "FK_Cashdesk_ItemSource_CoreSourceId",
          table: "Cashdesk");

      migrationBuilder.DropForeignKey(
          name: "FK_Contact_ItemSource_CoreSourceId",
          table: "Contact");

      migrationBuilder.DropForeignKey(
          name: "FK_ContactSegment_ItemSource_CoreSourceId",
          table: "ContactSegment");

      migrationBuilder.DropForeignKey(
          name: "FK_Payment_ItemSource_CoreSourceId",
          table: "Payment");

      migrationBuilder.DropForeignKey(
          name: "FK_PriceList_ItemSource_CoreSourceId",
          table: "PriceList");

      migrationBuilder.DropForeignKey(
          name: "FK_Product_ItemSource_CoreSourceId",
          table: "Product");

      migrationBuilder.DropForeignKey(
          name: "FK_ProductSegment_ItemSource_CoreSourceId",
          table: "ProductSegment");

      migrationBuilder.DropForeignKey(
          name: "FK_PromoCode_ItemSource_CoreSourceId",
          table: "PromoCode");

      migrationBuilder.DropForeignKey(
          name: "FK_PromoCodePool_ItemSource_CoreSourceId",
          table: "PromoCodePool");

      migrationBuilder.DropForeignKey(
          name: "FK_PromoGroup_ItemSource_CoreSourceId",
          table: "PromoGroup");

      migrationBuilder.DropForeignKey(
          name: "FK_Promotion_ItemSource_CoreSourceId",
          table: "Promotion");

      migrationBuilder.DropForeignKey(
          name: "FK_Purchase_ItemSource_CoreSourceId",
          table: "Purchase");

      migrationBuilder.DropForeignKey(
          name: "FK_PurchaseBenefit_ItemSource_CoreSourceId",
          table: "PurchaseBenefit");

      migrationBuilder.DropForeignKey(
          name: "FK_PurchaseProduct_ItemSource_CoreSourceId",
          table: "PurchaseProduct");

      migrationBuilder.DropForeignKey(
          name: "FK_Refund_ItemSource_CoreSourceId",
          table: "Refund");

      migrationBuilder.DropForeignKey(
          name: "FK_Shop_ItemSource_CoreSourceId",
          table: "Shop");

      migrationBuilder.DropForeignKey(
          name: "FK_ShopSegment_ItemSource_CoreSourceId",
          table: "ShopSegment");

      migrationBuilder.DropForeignKey(
          name: "FK_SubscriptionType_ItemSource_CoreSourceId",
          table: "SubscriptionType");

      // This is the last foreign key. A table added to this schema change needs its key dropped in
      // this group, and its index and its three columns dropped below. If its key were left in
      // place, the DropTable of ItemSource would fail.
      migrationBuilder.DropForeignKey(
          name: "FK_UnsubscribeReason_ItemSource_CoreSourceId",
          table: "UnsubscribeReason");

      // ItemSource can only be dropped now, once no foreign key points at it, and dropping it
      // discards every row it held. It can safely come before the index drops because those
      // indexes sit on the referencing tables, not on ItemSource itself.
      migrationBuilder.DropTable(
          name: "ItemSource");

      // There is one IX_<table>_CoreSourceId index per table, dropped here from UnsubscribeReason
      // back to BonusCharge. That order is irrelevant, but each index must be gone before its
      // CoreSourceId column is dropped. Some engines, SQL Server among them, reject dropping a
      // column that an index still covers.
      migrationBuilder.DropIndex(
          name: "IX_UnsubscribeReason_CoreSourceId",
          table: "UnsubscribeReason");

      migrationBuilder.DropIndex(
          name: "IX_SubscriptionType_CoreSourceId",
          table: "SubscriptionType");

      migrationBuilder.DropIndex(
          name: "IX_ShopSegment_CoreSourceId",
          table: "ShopSegment");

      migrationBuilder.DropIndex(
          name: "IX_Shop_CoreSourceId",
          table: "Shop");

      migrationBuilder.DropIndex(
          name: "IX_Refund_CoreSourceId",
          table: "Refund");

      migrationBuilder.DropIndex(
          name: "IX_PurchaseProduct_CoreSourceId",
          table: "PurchaseProduct");

      migrationBuilder.DropIndex(
          name: "IX_PurchaseBenefit_CoreSourceId",
          table: "PurchaseBenefit");

      migrationBuilder.DropIndex(
          name: "IX_Purchase_CoreSourceId",
          table: "Purchase");

      migrationBuilder.DropIndex(
          name: "IX_Promotion_CoreSourceId",
          table: "Promotion");

      migrationBuilder.DropIndex(
          name: "IX_PromoGroup_CoreSourceId",
          table: "PromoGroup");

      migrationBuilder.DropIndex(
          name: "IX_PromoCodePool_CoreSourceId",
          table: "PromoCodePool");

      migrationBuilder.DropIndex(
          name: "IX_PromoCode_CoreSourceId",
          table: "PromoCode");

      migrationBuilder.DropIndex(
          name: "IX_ProductSegment_CoreSourceId",
          table: "ProductSegment");

      migrationBuilder.DropIndex(
          name: "IX_Product_CoreSourceId",
          table: "Product");

      migrationBuilder.DropIndex(
          name: "IX_PriceList_CoreSourceId",
          table: "PriceList");

      migrationBuilder.DropIndex(
          name: "IX_Payment_CoreSourceId",
          table: "Payment");

      migrationBuilder.DropIndex(
          name: "IX_ContactSegment_CoreSourceId",
          table: "ContactSegment");

      migrationBuilder.DropIndex(
          name: "IX_Contact_CoreSourceId",
          table: "Contact");

      migrationBuilder.DropIndex(
          name: "IX_Cashdesk_CoreSourceId",
          table: "Cashdesk");

      migrationBuilder.DropIndex(
          name: "IX_Card_CoreSourceId",
          table: "Card");

      migrationBuilder.DropIndex(
          name: "IX_Brand_CoreSourceId",
          table: "Brand");

      migrationBuilder.DropIndex(
          name: "IX_BonusType_CoreSourceId",
          table: "BonusType");

      migrationBuilder.DropIndex(
          name: "IX_BonusExpense_CoreSourceId",
          table: "BonusExpense");

      migrationBuilder.DropIndex(
          name: "IX_BonusCharge_CoreSourceId",
          table: "BonusCharge");

      // Each table loses its three columns CoreSourceId, CreatedOn and ModifiedOn together,
      // following the same table order as the indexes. Twenty-four tables times three columns
      // gives the 72 DropColumn calls that follow. CoreSourceId can be dropped at this point only
      // because both its foreign key and its index were removed earlier in this method.
      migrationBuilder.DropColumn(
          name: "CoreSourceId",
          table: "UnsubscribeReason");

      // CreatedOn and ModifiedOn have no key or index in this method, so they are dropped
      // directly, and whatever timestamps they held are discarded with them.
      migrationBuilder.DropColumn(
          name: "CreatedOn",
          table: "UnsubscribeReason");

      migrationBuilder.DropColumn(
          name: "ModifiedOn",
          table: "UnsubscribeReason");

      migrationBuilder.DropColumn(
          name: "CoreSourceId",
          table: "SubscriptionType");

      migrationBuilder.DropColumn(
          name: "CreatedOn",
          table: "SubscriptionType");

      migrationBuilder.DropColumn(
          name: "ModifiedOn",
          table: "SubscriptionType");

      migrationBuilder.DropColumn(
          name: "CoreSourceId",
          table: "ShopSegment");

      migrationBuilder.DropColumn(
          name: "CreatedOn",
          table: "ShopSegment");

      migrationBuilder.DropColumn(
          name: "ModifiedOn",
          table: "ShopSegment");

      migrationBuilder.DropColumn(
          name: "CoreSourceId",
          table: "Shop");

      migrationBuilder.DropColumn(
          name: "CreatedOn",
          table: "Shop");

      migrationBuilder.DropColumn(
          name: "ModifiedOn",
          table: "Shop");

      migrationBuilder.DropColumn(
          name: "CoreSourceId",
          table: "Refund");

      migrationBuilder.DropColumn(
          name: "CreatedOn",
          table: "Refund");

      migrationBuilder.DropColumn(
          name: "ModifiedOn",
          table: "Refund");

      migrationBuilder.DropColumn(
          name: "CoreSourceId",
          table: "PurchaseProduct");

      migrationBuilder.DropColumn(
          name: "CreatedOn",
          table: "PurchaseProduct");

      migrationBuilder.DropColumn(
          name: "ModifiedOn",
          table: "PurchaseProduct");

      migrationBuilder.DropColumn(
          name: "CoreSourceId",
          table: "PurchaseBenefit");

      migrationBuilder.DropColumn(
          name: "CreatedOn",
          table: "PurchaseBenefit");

      migrationBuilder.DropColumn(
          name: "ModifiedOn",
          table: "PurchaseBenefit");

      migrationBuilder.DropColumn(
          name: "CoreSourceId",
          table: "Purchase");

      // Purchase, PurchaseBenefit and PurchaseProduct each have their own copies of these columns.
      // Dropping them on one table does not touch the others, so every table needs its own three
      // calls.
      migrationBuilder.DropColumn(
          name: "CreatedOn",
          table: "Purchase");

      migrationBuilder.DropColumn(
          name: "ModifiedOn",
          table: "Purchase");

      migrationBuilder.DropColumn(
          name: "CoreSourceId",
          table: "Promotion");

      migrationBuilder.DropColumn(
          name: "CreatedOn",
          table: "Promotion");

      migrationBuilder.DropColumn(
          name: "ModifiedOn",
          table: "Promotion");

      migrationBuilder.DropColumn(
          name: "CoreSourceId",
          table: "PromoGroup");

      migrationBuilder.DropColumn(
          name: "CreatedOn",
          table: "PromoGroup");

      migrationBuilder.DropColumn(
          name: "ModifiedOn",
          table: "PromoGroup");

      migrationBuilder.DropColumn(
          name: "CoreSourceId",
          table: "PromoCodePool");

      migrationBuilder.DropColumn(
          name: "CreatedOn",
          table: "PromoCodePool");

      migrationBuilder.DropColumn(
          name: "ModifiedOn",
          table: "PromoCodePool");

      migrationBuilder.DropColumn(
          name: "CoreSourceId",
          table: "PromoCode");

      migrationBuilder.DropColumn(
          name: "CreatedOn",
          table: "PromoCode");

      migrationBuilder.DropColumn(
          name: "ModifiedOn",
          table: "PromoCode");

      migrationBuilder.DropColumn(
          name: "CoreSourceId",
          table: "ProductSegment");

      migrationBuilder.DropColumn(
          name: "CreatedOn",
          table: "ProductSegment");

      migrationBuilder.DropColumn(
          name: "ModifiedOn",
          table: "ProductSegment");

      migrationBuilder.DropColumn(
          name: "CoreSourceId",
          table: "Product");

      migrationBuilder.DropColumn(
          name: "CreatedOn",
          table: "Product");

      migrationBuilder.DropColumn(
          name: "ModifiedOn",
          table: "Product");

      migrationBuilder.DropColumn(
          name: "CoreSourceId",
          table: "PriceList");

      migrationBuilder.DropColumn(
          name: "CreatedOn",
          table: "PriceList");

      migrationBuilder.DropColumn(
          name: "ModifiedOn",
          table: "PriceList");

      migrationBuilder.DropColumn(
          name: "CoreSourceId",
          table: "Payment");

      migrationBuilder.DropColumn(
          name: "CreatedOn",
          table: "Payment");

      migrationBuilder.DropColumn(
          name: "ModifiedOn",
          table: "Payment");

      migrationBuilder.DropColumn(
          name: "CoreSourceId",
          table: "ContactSegment");

      migrationBuilder.DropColumn(
          name: "CreatedOn",
          table: "ContactSegment");

      migrationBuilder.DropColumn(
          name: "ModifiedOn",
          table: "ContactSegment");

      migrationBuilder.DropColumn(
          name: "CoreSourceId",
          table: "Contact");

      migrationBuilder.DropColumn(
          name: "CreatedOn",
          table: "Contact");

      migrationBuilder.DropColumn(
          name: "ModifiedOn",
          table: "Contact");

      migrationBuilder.DropColumn(
          name: "CoreSourceId",
          table: "Cashdesk");

      migrationBuilder.DropColumn(
          name: "CreatedOn",
          table: "Cashdesk");

      migrationBuilder.DropColumn(
          name: "ModifiedOn",
          table: "Cashdesk");

      migrationBuilder.DropColumn(
          name: "CoreSourceId",
          table: "Card");

      migrationBuilder.DropColumn(
          name: "CreatedOn",
          table: "Card");

      migrationBuilder.DropColumn(
          name: "ModifiedOn",
          table: "Card");

      migrationBuilder.DropColumn(
          name: "CoreSourceId",
          table: "Brand");

      migrationBuilder.DropColumn(
          name: "CreatedOn",
          table: "Brand");

      migrationBuilder.DropColumn(
          name: "ModifiedOn",
          table: "Brand");

      migrationBuilder.DropColumn(
          name: "CoreSourceId",
          table: "BonusType");

      migrationBuilder.DropColumn(
          name: "CreatedOn",
          table: "BonusType");

      migrationBuilder.DropColumn(
          name: "ModifiedOn",
          table: "BonusType");

      migrationBuilder.DropColumn(
          name: "CoreSourceId",
          table: "BonusExpense");

      migrationBuilder.DropColumn(
          name: "CreatedOn",
          table: "BonusExpense");

      migrationBuilder.DropColumn(
          name: "ModifiedOn",
          table: "BonusExpense");

      migrationBuilder.DropColumn(
          name: "CoreSourceId",
          table: "BonusCharge");

      migrationBuilder.DropColumn(
          name: "CreatedOn",
          table: "BonusCharge");

      // This is the last column drop. Once it runs, BonusCharge and the other twenty-three tables
      // no longer carry any of the three columns. The ItemSource table, its foreign keys and the
      // CoreSourceId indexes are also gone, so the whole schema change is removed.
      migrationBuilder.DropColumn(
          name: "ModifiedOn",
          table: "BonusCharge");
    }
  }
}
