/*
 * Moves the PurchaseBenefit columns of the owned ForEvery value, nested under ChargeBonus and
 * ConstCharge, from a ForEveryMoney prefix to a ForEvery prefix, and adds a ForEveryType column.
 * The designer half of this partial class holds the model snapshot that matches the schema after
 * Up. Down undoes Up step by step in reverse order.
 */
using Talneren.Loyalty.Processing.Application;
using Talneren.Loyalty.Processing.Domain;
using Talneren.Loyalty.Processing.Domain.Benefits.AllowBonusPaymentBenefit;
using Talneren.Loyalty.Processing.Domain.Benefits.ChargeBonusBenefit;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Metadata;
using Microsoft.EntityFrameworkCore.Migrations;
using Npgsql.EntityFrameworkCore.PostgreSQL.Metadata;

namespace Talneren.Loyalty.Processing.Storage.Migrations
{
    public partial class ForEveryN : Migration
    {
        /// <summary>
        /// The columns are renamed rather than dropped and re-added, so existing rows keep their
        /// Type, ProductSegmentId and Amount values.
        /// </summary>
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            migrationBuilder.RenameColumn(
                name: "ChargeBonus_ConstCharge_ForEveryMoney_Type",
                table: "PurchaseBenefit",
                newName: "ChargeBonus_ConstCharge_ForEvery_Type");

            migrationBuilder.RenameColumn(
                name: "ChargeBonus_ConstCharge_ForEveryMoney_ProductSegmentId",
                table: "PurchaseBenefit",
                newName: "ChargeBonus_ConstCharge_ForEvery_ProductSegmentId");

            migrationBuilder.RenameColumn(
                name: "ChargeBonus_ConstCharge_ForEveryMoney_Amount",
                table: "PurchaseBenefit",
                newName: "ChargeBonus_ConstCharge_ForEvery_Amount");

            // Both index names end in a tilde because they are cut to the 63-character identifier
            // limit declared in the model. The old name here must match the stored, shortened name
            // exactly.
            migrationBuilder.RenameIndex(
                name: "IX_PurchaseBenefit_ChargeBonus_ConstCharge_ForEveryMoney_Produ~",
                table: "PurchaseBenefit",
                newName: "IX_PurchaseBenefit_ChargeBonus_ConstCharge_ForEvery_ProductSeg~");

            // The column is non-null with a default of 0, so every existing row gets 0 when it is
            // added.
            migrationBuilder.AddColumn<int>(
                name: "ChargeBonus_ConstCharge_ForEvery_ForEveryType",
                table: "PurchaseBenefit",
                nullable: false,
                defaultValue: 0);
        }

        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // Dropping this column discards any ForEveryType values written after Up ran.
            migrationBuilder.DropColumn(
                name: "ChargeBonus_ConstCharge_ForEvery_ForEveryType",
                table: "PurchaseBenefit");

            migrationBuilder.RenameColumn(
                name: "ChargeBonus_ConstCharge_ForEvery_Type",
                table: "PurchaseBenefit",
                newName: "ChargeBonus_ConstCharge_ForEveryMoney_Type");

            migrationBuilder.RenameColumn(
                name: "ChargeBonus_ConstCharge_ForEvery_ProductSegmentId",
                table: "PurchaseBenefit",
                newName: "ChargeBonus_ConstCharge_ForEveryMoney_ProductSegmentId");

            migrationBuilder.RenameColumn(
                name: "ChargeBonus_ConstCharge_ForEvery_Amount",
                table: "PurchaseBenefit",
                newName: "ChargeBonus_ConstCharge_ForEveryMoney_Amount");

            // Restores the shortened index name that Up replaced.
            migrationBuilder.RenameIndex(
                name: "IX_PurchaseBenefit_ChargeBonus_ConstCharge_ForEvery_ProductSeg~",
                table: "PurchaseBenefit",
                newName: "IX_PurchaseBenefit_ChargeBonus_ConstCharge_ForEveryMoney_Produ~");
        }
    }
}
