/*
 * Adds a Cashdesk table with a unique code and lets each Purchase optionally reference one, while
 * removing the Description column from Shop. Up builds the column, table, indexes and foreign key
 * in that order so each step finds what it needs. Down undoes them in reverse dependency order.
 */
using Microsoft.EntityFrameworkCore.Migrations;

namespace Talneren.Loyalty.Processing.Storage.Migrations
{
    public partial class Cashdesk : Migration
    {
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // Dropping Description discards its stored values, so Down can only re-add it as an
            // empty nullable column.
            migrationBuilder.DropColumn(
                name: "Description",
                table: "Shop");

            // Nullable so existing Purchase rows, which have no cash desk, stay valid when the
            // column is added.
            migrationBuilder.AddColumn<System.Guid>(
                name: "CashdeskId",
                table: "Purchase",
                nullable: true);

            migrationBuilder.CreateTable(
                name: "Cashdesk",
                columns: table => new
                {
                    Id = table.Column<System.Guid>(nullable: false),
                    Code = table.Column<string>(nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_Cashdesk", x => x.Id);
                });

            migrationBuilder.CreateIndex(
                name: "IX_Purchase_CashdeskId",
                table: "Purchase",
                column: "CashdeskId");

            // Unique index, so two cash desks cannot share a Code.
            migrationBuilder.CreateIndex(
                name: "IX_Cashdesk_Code",
                table: "Cashdesk",
                column: "Code",
                unique: true);

            // Restrict blocks deleting a Cashdesk while any Purchase still references it.
            migrationBuilder.AddForeignKey(
                name: "FK_Purchase_Cashdesk_CashdeskId",
                table: "Purchase",
                column: "CashdeskId",
                principalTable: "Cashdesk",
                principalColumn: "Id",
                onDelete: ReferentialAction.Restrict);
        }

        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // The foreign key must be removed before the Cashdesk table it points to can be
            // dropped.
            migrationBuilder.DropForeignKey(
                name: "FK_Purchase_Cashdesk_CashdeskId",
                table: "Purchase");

            migrationBuilder.DropTable(
                name: "Cashdesk");

            migrationBuilder.DropIndex(
                name: "IX_Purchase_CashdeskId",
                table: "Purchase");

            migrationBuilder.DropColumn(
                name: "CashdeskId",
                table: "Purchase");

            migrationBuilder.AddColumn<string>(
                name: "Description",
                table: "Shop",
                nullable: true);
        }
    }
}
