/*
 * Adds a non-null integer column Discount_SetUsingType to PurchaseBenefit and sets it to 1 on
 * every existing row; Down drops the column and its values.
 */
using Microsoft.EntityFrameworkCore.Migrations;

namespace Talneren.Loyalty.Processing.Storage.Migrations {
    public partial class AddSetUsingTypeToDiscountBenefit : Migration {
        protected override void Up(MigrationBuilder migrationBuilder) {
            migrationBuilder.AddColumn<int>(
                name: "Discount_SetUsingType",
                table: "PurchaseBenefit",
                nullable: false,
                defaultValue: 0);

            // Runs once, after the column exists with default 0, so only rows present now get 1,
            // including rows without a discount.
            migrationBuilder.Sql("update \"PurchaseBenefit\" set \"Discount_SetUsingType\" = '1';");
        }

        protected override void Down(MigrationBuilder migrationBuilder) {
            migrationBuilder.DropColumn(
                name: "Discount_SetUsingType",
                table: "PurchaseBenefit");
        }
    }
}
