/*
 * Removes the Name column from the Product table when applied, and adds it back as a nullable
 * string column when reverted.
 */
using Microsoft.EntityFrameworkCore.Migrations;
using Npgsql.EntityFrameworkCore.PostgreSQL.Metadata;

namespace Talneren.Loyalty.Processing.Storage.Migrations
{
    public partial class RemoveProductName : Migration
    {
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // Dropping the column also deletes every stored product name.
            migrationBuilder.DropColumn(
                name: "Name",
                table: "Product");
        }

        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // The column is nullable so existing rows can be left without a value, because the
            // dropped names are not brought back.
            migrationBuilder.AddColumn<string>(
                name: "Name",
                table: "Product",
                nullable: true);
        }
    }
}
