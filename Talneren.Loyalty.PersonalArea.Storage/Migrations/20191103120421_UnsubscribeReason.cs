/*
 * Replaces the Subscription table's Reason column with a nullable ReasonId that references a new
 * UnsubscribeReason lookup table, seeded with seven fixed codes. Up drops the old column, adds the
 * new one, creates and fills the table, then adds a unique index on Code, an index on ReasonId and
 * the foreign key. Down reverses these steps and recreates Reason as a nullable int, but the
 * values it held are not brought back.
 */
using System;
using Microsoft.EntityFrameworkCore.Migrations;

namespace Talneren.Loyalty.PersonalArea.Storage.Migrations
{
    public partial class UnsubscribeReason : Migration
    {
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // Existing Reason values are discarded here and nothing copies them into ReasonId, so
            // every existing subscription starts with a null ReasonId.
            migrationBuilder.DropColumn(
                name: "Reason",
                table: "Subscription");

            // Nullable, so a subscription needs no UnsubscribeReason row unless a reason is set.
            migrationBuilder.AddColumn<Guid>(
                name: "ReasonId",
                table: "Subscription",
                nullable: true);

            migrationBuilder.CreateTable(
                name: "UnsubscribeReason",
                columns: table => new
                    {
                        Id = table.Column<Guid>(nullable: false),
                        Code = table.Column<string>(nullable: false),
                    },
                constraints: table =>
                {
                    table.PrimaryKey("PK_UnsubscribeReason", x => x.Id);
                });

            // These Ids must stay equal to the HasData Ids in the model snapshot, or the next
            // generated migration would see changed seed rows and emit updates or deletes for
            // them.
            migrationBuilder.InsertData(
                table: "UnsubscribeReason",
                columns: new[] { "Id", "Code" },
                values: new object[,]
                {
                    { new Guid("d086c650-f6f7-4680-8ddd-014bf9ebbbde"), "Spam" },
                    { new Guid("cf81b86f-8a8e-4c70-8c09-7ca484e6c000"), "TooOften" },
                    { new Guid("2a0dbf6d-70d8-4103-b04e-feac622bb8f4"), "NotInterested" },
                    { new Guid("4b02cc87-8cdb-464a-bca4-f592fd003039"), "OnlyOnePromo" },
                    { new Guid("3ce227df-d871-4bf7-991c-09b54b0e30b7"), "InappropriateContent" },
                    { new Guid("efed7fe2-644d-4b5b-bfcf-335d2df88cec"), "SeekInformationMyself" },
                    { new Guid("cf765f93-ae6f-40f6-977b-bed6282f1f5e"), "OtherSources" }
                });

            migrationBuilder.CreateIndex(
                name: "IX_Subscription_ReasonId",
                table: "Subscription",
                column: "ReasonId");

            // Unique, so inserting a second reason with an existing Code fails.
            migrationBuilder.CreateIndex(
                name: "IX_UnsubscribeReason_Code",
                table: "UnsubscribeReason",
                column: "Code",
                unique: true);

            // Restrict makes deleting a reason fail while any subscription still references it.
            migrationBuilder.AddForeignKey(
                name: "FK_Subscription_UnsubscribeReason_ReasonId",
                table: "Subscription",
                column: "ReasonId",
                principalTable: "UnsubscribeReason",
                principalColumn: "Id",
                onDelete: ReferentialAction.Restrict);
        }

        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // Dropped first because the table it references is dropped next.
            migrationBuilder.DropForeignKey(
                name: "FK_Subscription_UnsubscribeReason_ReasonId",
                table: "Subscription");

            migrationBuilder.DropTable(
                name: "UnsubscribeReason");

            migrationBuilder.DropIndex(
                name: "IX_Subscription_ReasonId",
                table: "Subscription");

            migrationBuilder.DropColumn(
                name: "ReasonId",
                table: "Subscription");

            // Only the column comes back; every row gets null.
            migrationBuilder.AddColumn<int>(
                name: "Reason",
                table: "Subscription",
                nullable: true);
        }
    }
}
