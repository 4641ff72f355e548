/*
 * Adds a boolean flag to promo-code pools and optional start and finish dates to promo codes; Down
 * drops the same three columns to restore the earlier schema.
 */
using System;
using Microsoft.EntityFrameworkCore.Migrations;

namespace Talneren.Loyalty.PersonalArea.Storage.Migrations
{
    public partial class IsValidityPromocode : Migration
    {
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // Non-nullable with a default of false, so rows already in the pool table receive
            // false instead of making the column add fail.
            migrationBuilder.AddColumn<bool>(
                name: "IsLimitValidity",
                table: "PromoCodePool",
                nullable: false,
                defaultValue: false);

            // Nullable, so existing promo codes get null here and in StartDate.
            migrationBuilder.AddColumn<DateTime>(
                name: "FinishDate",
                table: "PromoCode",
                nullable: true);

            migrationBuilder.AddColumn<DateTime>(
                name: "StartDate",
                table: "PromoCode",
                nullable: true);
        }

        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // Dropping discards stored values; reapplying Up later leaves every row false and null
            // again.
            migrationBuilder.DropColumn(
                name: "IsLimitValidity",
                table: "PromoCodePool");

            migrationBuilder.DropColumn(
                name: "FinishDate",
                table: "PromoCode");

            migrationBuilder.DropColumn(
                name: "StartDate",
                table: "PromoCode");
        }
    }
}
