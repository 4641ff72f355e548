/*
 * Adds a required boolean IsMain column to the Card table, and rolling back drops it.
 */
using Microsoft.EntityFrameworkCore.Migrations;
using Npgsql.EntityFrameworkCore.PostgreSQL.Metadata;

namespace Talneren.Loyalty.PersonalArea.Storage.Migrations
{
    public partial class AddIsMainToCard : Migration
    {
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // Rows already in Card get false, because a non-nullable column needs a value for
            // them.
            migrationBuilder.AddColumn<bool>(
                name: "IsMain",
                table: "Card",
                nullable: false,
                defaultValue: false);
        }

        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // Rolling back discards every stored IsMain value.
            migrationBuilder.DropColumn(
                name: "IsMain",
                table: "Card");
        }
    }
}
