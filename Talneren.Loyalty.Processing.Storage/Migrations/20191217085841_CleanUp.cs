/*
 * Drops the IsMain column from Card and lets Product.Name hold null; Down reverses both steps.
 */
using Microsoft.EntityFrameworkCore.Migrations;

namespace Talneren.Loyalty.Processing.Storage.Migrations
{
    public partial class CleanUp : Migration
    {
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // Stored IsMain values are lost here, so Down can only re-add the column with false in
            // every row.
            migrationBuilder.DropColumn(
                name: "IsMain",
                table: "Card");

            migrationBuilder.AlterColumn<string>(
                name: "Name",
                table: "Product",
                nullable: true,
                oldClrType: typeof(string));
        }

        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // Going back to non-null needs every Product row to have a Name, since PostgreSQL
            // rejects the change while nulls remain.
            migrationBuilder.AlterColumn<string>(
                name: "Name",
                table: "Product",
                nullable: false,
                oldClrType: typeof(string),
                oldNullable: true);

            migrationBuilder.AddColumn<bool>(
                name: "IsMain",
                table: "Card",
                nullable: false,
                defaultValue: false);
        }
    }
}
