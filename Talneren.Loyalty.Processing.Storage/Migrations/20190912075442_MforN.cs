/*
 * Reshapes the PurchaseBenefit table so its flat columns match the nested owned types of
 * PurchaseBenefit, where each column name is the navigation path joined by underscores, as in
 * ChargeBonus_Expiration_Period_Duration. Up clears the table, drops the jsonb Conditions column,
 * renames six existing columns to new meanings, then adds the remaining columns, indexes and
 * foreign keys to ProductSegment. Down undoes each step in reverse order: keys and indexes first,
 * then columns and renames, then Conditions. Down restores only the schema; rows deleted by Up are
 * not brought back.
 */
using System;
using Microsoft.EntityFrameworkCore.Metadata;
using Microsoft.EntityFrameworkCore.Migrations;
using Npgsql.EntityFrameworkCore.PostgreSQL.Metadata;

namespace Talneren.Loyalty.Processing.Storage.Migrations
{
    public partial class MforN : Migration
    {
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // Every benefit row goes before the renames because those columns take new meanings:
            // Discount_Percent becomes ChargeBonus_Expiration_Period_Duration, for example. Any
            // old value left in place would be read as a value of the new field.
            migrationBuilder.Sql("DELETE FROM \"PurchaseBenefit\"");
            // Down re-creates this column as nullable jsonb. Whatever it held is lost here.
            migrationBuilder.DropColumn(
                name: "Conditions",
                table: "PurchaseBenefit");

            // A rename changes only the name, so the column keeps its current type and
            // constraints. None of the six new names equals an old name still in use, so these
            // renames can run in any order without a clash.
            migrationBuilder.RenameColumn(
                name: "Discount_Percent",
                table: "PurchaseBenefit",
                newName: "ChargeBonus_Expiration_Period_Duration");

            migrationBuilder.RenameColumn(
                name: "ChargeBonus_Expiration_PeriodType",
                table: "PurchaseBenefit",
                newName: "ChargeBonus_Activation_Period_Duration");

            // The two Discount columns cross over: ChargeBonus_Expiration_Period becomes
            // Discount_N, and ChargeBonus_Expiration_ExpireType becomes Discount_M. Down must
            // reverse the same pairs.
            migrationBuilder.RenameColumn(
                name: "ChargeBonus_Expiration_Period",
                table: "PurchaseBenefit",
                newName: "Discount_N");

            migrationBuilder.RenameColumn(
                name: "ChargeBonus_Expiration_ExpireType",
                table: "PurchaseBenefit",
                newName: "Discount_M");

            migrationBuilder.RenameColumn(
                name: "ChargeBonus_Activation_PeriodType",
                table: "PurchaseBenefit",
                newName: "ChargeBonus_ForEveryMoney_Amount");

            migrationBuilder.RenameColumn(
                name: "ChargeBonus_Activation_Period",
                table: "PurchaseBenefit",
                newName: "AllowBonusPaymentParams_PercentTo");

            // Non-nullable columns get a default so that ALTER TABLE can satisfy NOT NULL on
            // existing rows. The table is empty after the delete, but the default still stays on
            // the column for later inserts.
            migrationBuilder.AddColumn<int>(
                name: "AllowBonusPaymentParams_PercentFrom",
                table: "PurchaseBenefit",
                nullable: false,
                defaultValue: 0);

            // Nullable, matching the Guid? property in the model. Null leaves the benefit without
            // a product segment, so the foreign key added below does not check it.
            migrationBuilder.AddColumn<Guid>(
                name: "AllowBonusPaymentParams_ProductSegmentId",
                table: "PurchaseBenefit",
                nullable: true);

            migrationBuilder.AddColumn<int>(
                name: "AllowBonusPaymentParams_Type",
                table: "PurchaseBenefit",
                nullable: false,
                defaultValue: 0);

            // Only the Expiration type is added here. The old ChargeBonus_Expiration_ExpireType
            // column was renamed to Discount_M above rather than reused for this.
            migrationBuilder.AddColumn<int>(
                name: "ChargeBonus_Expiration_Type",
                table: "PurchaseBenefit",
                nullable: false,
                defaultValue: 0);

            migrationBuilder.AddColumn<Guid>(
                name: "ChargeBonus_ForEveryMoney_ProductSegmentId",
                table: "PurchaseBenefit",
                nullable: true);

            migrationBuilder.AddColumn<int>(
                name: "ChargeBonus_ForEveryMoney_Type",
                table: "PurchaseBenefit",
                nullable: false,
                defaultValue: 0);

            // Discount_Amount is double, unlike the int M and N columns, to match the double
            // Amount on Discount.
            migrationBuilder.AddColumn<double>(
                name: "Discount_Amount",
                table: "PurchaseBenefit",
                nullable: false,
                defaultValue: 0.0);

            migrationBuilder.AddColumn<Guid>(
                name: "Discount_SegmentId",
                table: "PurchaseBenefit",
                nullable: true);

            migrationBuilder.AddColumn<int>(
                name: "Discount_Type",
                table: "PurchaseBenefit",
                nullable: false,
                defaultValue: 0);

            migrationBuilder.AddColumn<double>(
                name: "TotalAmountInRangeCondition_AmountFrom",
                table: "PurchaseBenefit",
                nullable: false,
                defaultValue: 0.0);

            // Nullable, unlike AmountFrom, to match double? AmountTo in the model. Rows that exist
            // when this runs would get null here and 0.0 in AmountFrom.
            migrationBuilder.AddColumn<double>(
                name: "TotalAmountInRangeCondition_AmountTo",
                table: "PurchaseBenefit",
                nullable: true);

            migrationBuilder.AddColumn<bool>(
                name: "TotalAmountInRangeCondition_Enabled",
                table: "PurchaseBenefit",
                nullable: false,
                defaultValue: false);

            // Each Period type column pairs with a renamed Duration column. Here
            // ChargeBonus_Activation_Period_Duration came from ChargeBonus_Expiration_PeriodType.
            migrationBuilder.AddColumn<int>(
                name: "ChargeBonus_Activation_Period_Type",
                table: "PurchaseBenefit",
                nullable: false,
                defaultValue: 0);

            migrationBuilder.AddColumn<int>(
                name: "ChargeBonus_Expiration_Period_Type",
                table: "PurchaseBenefit",
                nullable: false,
                defaultValue: 0);

            // One index for each new segment foreign key column, mirroring the HasIndex calls on
            // the ProductSegmentId and SegmentId owned properties.
            migrationBuilder.CreateIndex(
                name: "IX_PurchaseBenefit_AllowBonusPaymentParams_ProductSegmentId",
                table: "PurchaseBenefit",
                column: "AllowBonusPaymentParams_ProductSegmentId");

            migrationBuilder.CreateIndex(
                name: "IX_PurchaseBenefit_ChargeBonus_ForEveryMoney_ProductSegmentId",
                table: "PurchaseBenefit",
                column: "ChargeBonus_ForEveryMoney_ProductSegmentId");

            migrationBuilder.CreateIndex(
                name: "IX_PurchaseBenefit_Discount_SegmentId",
                table: "PurchaseBenefit",
                column: "Discount_SegmentId");

            // The trailing tilde appears because PostgreSQL limits identifiers to 63 characters,
            // matching MaxIdentifierLength 63 in the model. Down must drop the key by this exact
            // truncated name. Restrict blocks deleting a ProductSegment while any benefit row
            // points at it.
            migrationBuilder.AddForeignKey(
                name: "FK_PurchaseBenefit_ProductSegment_AllowBonusPaymentParams_Prod~",
                table: "PurchaseBenefit",
                column: "AllowBonusPaymentParams_ProductSegmentId",
                principalTable: "ProductSegment",
                principalColumn: "Id",
                onDelete: ReferentialAction.Restrict);

            migrationBuilder.AddForeignKey(
                name: "FK_PurchaseBenefit_ProductSegment_ChargeBonus_ForEveryMoney_Pr~",
                table: "PurchaseBenefit",
                column: "ChargeBonus_ForEveryMoney_ProductSegmentId",
                principalTable: "ProductSegment",
                principalColumn: "Id",
                onDelete: ReferentialAction.Restrict);

            migrationBuilder.AddForeignKey(
                name: "FK_PurchaseBenefit_ProductSegment_Discount_SegmentId",
                table: "PurchaseBenefit",
                column: "Discount_SegmentId",
                principalTable: "ProductSegment",
                principalColumn: "Id",
                onDelete: ReferentialAction.Restrict);
        }

        /// <summary>
        /// Foreign keys and indexes are dropped first, so that each added column is removed with
        /// nothing left that depends on it by name.
        /// </summary>
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            migrationBuilder.DropForeignKey(
                name: "FK_PurchaseBenefit_ProductSegment_AllowBonusPaymentParams_Prod~",
                table: "PurchaseBenefit");

            migrationBuilder.DropForeignKey(
                name: "FK_PurchaseBenefit_ProductSegment_ChargeBonus_ForEveryMoney_Pr~",
                table: "PurchaseBenefit");

            migrationBuilder.DropForeignKey(
                name: "FK_PurchaseBenefit_ProductSegment_Discount_SegmentId",
                table: "PurchaseBenefit");

            migrationBuilder.DropIndex(
                name: "IX_PurchaseBenefit_AllowBonusPaymentParams_ProductSegmentId",
                table: "PurchaseBenefit");

            migrationBuilder.DropIndex(
                name: "IX_PurchaseBenefit_ChargeBonus_ForEveryMoney_ProductSegmentId",
                table: "PurchaseBenefit");

            migrationBuilder.DropIndex(
                name: "IX_PurchaseBenefit_Discount_SegmentId",
                table: "PurchaseBenefit");

            // Only the columns that Up added are dropped. The six renamed columns survive and are
            // renamed back below.
            migrationBuilder.DropColumn(
                name: "AllowBonusPaymentParams_PercentFrom",
                table: "PurchaseBenefit");

            migrationBuilder.DropColumn(
                name: "AllowBonusPaymentParams_ProductSegmentId",
                table: "PurchaseBenefit");

            migrationBuilder.DropColumn(
                name: "AllowBonusPaymentParams_Type",
                table: "PurchaseBenefit");

            migrationBuilder.DropColumn(
                name: "ChargeBonus_Expiration_Type",
                table: "PurchaseBenefit");

            migrationBuilder.DropColumn(
                name: "ChargeBonus_ForEveryMoney_ProductSegmentId",
                table: "PurchaseBenefit");

            migrationBuilder.DropColumn(
                name: "ChargeBonus_ForEveryMoney_Type",
                table: "PurchaseBenefit");

            migrationBuilder.DropColumn(
                name: "Discount_Amount",
                table: "PurchaseBenefit");

            migrationBuilder.DropColumn(
                name: "Discount_SegmentId",
                table: "PurchaseBenefit");

            migrationBuilder.DropColumn(
                name: "Discount_Type",
                table: "PurchaseBenefit");

            migrationBuilder.DropColumn(
                name: "TotalAmountInRangeCondition_AmountFrom",
                table: "PurchaseBenefit");

            migrationBuilder.DropColumn(
                name: "TotalAmountInRangeCondition_AmountTo",
                table: "PurchaseBenefit");

            migrationBuilder.DropColumn(
                name: "TotalAmountInRangeCondition_Enabled",
                table: "PurchaseBenefit");

            migrationBuilder.DropColumn(
                name: "ChargeBonus_Activation_Period_Type",
                table: "PurchaseBenefit");

            migrationBuilder.DropColumn(
                name: "ChargeBonus_Expiration_Period_Type",
                table: "PurchaseBenefit");

            // These renames must be the exact inverses of the ones in Up, or values land in the
            // wrong columns. Here ChargeBonus_Expiration_Period_Duration returns to
            // Discount_Percent.
            migrationBuilder.RenameColumn(
                name: "ChargeBonus_Expiration_Period_Duration",
                table: "PurchaseBenefit",
                newName: "Discount_Percent");

            migrationBuilder.RenameColumn(
                name: "ChargeBonus_Activation_Period_Duration",
                table: "PurchaseBenefit",
                newName: "ChargeBonus_Expiration_PeriodType");

            migrationBuilder.RenameColumn(
                name: "Discount_N",
                table: "PurchaseBenefit",
                newName: "ChargeBonus_Expiration_Period");

            // This reverses the crossover in Up: Discount_M goes back to
            // ChargeBonus_Expiration_ExpireType, and Discount_N went back to
            // ChargeBonus_Expiration_Period just above.
            migrationBuilder.RenameColumn(
                name: "Discount_M",
                table: "PurchaseBenefit",
                newName: "ChargeBonus_Expiration_ExpireType");

            migrationBuilder.RenameColumn(
                name: "ChargeBonus_ForEveryMoney_Amount",
                table: "PurchaseBenefit",
                newName: "ChargeBonus_Activation_PeriodType");

            migrationBuilder.RenameColumn(
                name: "AllowBonusPaymentParams_PercentTo",
                table: "PurchaseBenefit",
                newName: "ChargeBonus_Activation_Period");

            // Conditions returns as nullable jsonb with no data, because Up deleted every row.
            // Nullable lets any rows added after Up keep working without a value.
            migrationBuilder.AddColumn<string>(
                name: "Conditions",
                table: "PurchaseBenefit",
                type: "jsonb",
                nullable: true);
        }
    }
}
