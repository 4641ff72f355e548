/*
 * Adds a nullable integer Reason column to the Subscription table on upgrade and drops it on
 * rollback.
 */
using Microsoft.EntityFrameworkCore.Migrations;

namespace Talneren.Loyalty.PersonalArea.Storage.Migrations
{
    public partial class AddUnsubscribeReason : Migration
    {
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // Nullable so existing subscription rows need no value, matching the int? Reason in
            // the target model.
            migrationBuilder.AddColumn<int>(
                name: "Reason",
                table: "Subscription",
                nullable: true);
        }

        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // Dropping the column discards any stored reasons.
            migrationBuilder.DropColumn(
                name: "Reason",
                table: "Subscription");
        }
    }
}
