/*
 * Adds an integer Discount_AmountType column to the PurchaseBenefit table on upgrade and drops it
 * on downgrade.
 */
using System;
using Microsoft.EntityFrameworkCore.Migrations;

namespace Talneren.Loyalty.Processing.Storage.Migrations
{
    public partial class DiscountInMoney : Migration
    {
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // The default of 0 fills existing rows, since the column cannot be null.
            migrationBuilder.AddColumn<Int32>("Discount_AmountType", "PurchaseBenefit", nullable: false, defaultValue: 0);
        }

        protected override void Down(MigrationBuilder migrationBuilder)
        {
            migrationBuilder.DropColumn("Discount_AmountType", "PurchaseBenefit");
        }
    }
}
