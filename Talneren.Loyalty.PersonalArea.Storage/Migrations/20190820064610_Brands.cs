/*
 * Replaces the key-value Setting table with a Brand table holding the SMS sender name and
 * template, and links each Contact to a brand through a nullable BrandId. Up drops Setting, adds
 * the column, creates and seeds Brand with one "default" row, indexes both sides and only then
 * adds the foreign key. Down undoes these steps in reverse and recreates Setting with two fixed
 * rows carrying the same values the brand row held.
 */
using System;
using Microsoft.EntityFrameworkCore.Migrations;
using Npgsql.EntityFrameworkCore.PostgreSQL.Metadata;

namespace Talneren.Loyalty.PersonalArea.Storage.Migrations
{
    public partial class Brands : Migration
    {
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            migrationBuilder.DropTable(
                name: "Setting");

            // Nullable, so existing Contact rows get null and need no brand before the foreign key
            // is added.
            migrationBuilder.AddColumn<Guid>(
                name: "BrandId",
                table: "Contact",
                nullable: true);

            migrationBuilder.CreateTable(
                name: "Brand",
                columns: table => new
                {
                    Id = table.Column<Guid>(nullable: false),
                    Code = table.Column<string>(nullable: false),
                    SmsSenderName = table.Column<string>(nullable: true),
                    SmsTemplate = table.Column<string>(nullable: true)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_Brand", x => x.Id);
                });

            // This Id and these values match the HasData seed in the model snapshot; changing one
            // without the other makes the next generated migration delete and reinsert the row.
            migrationBuilder.InsertData(
                table: "Brand",
                columns: new[] { "Id", "Code", "SmsSenderName", "SmsTemplate" },
                values: new object[] { new Guid("fa2e8409-c20e-464b-a034-16024a39a3d7"), "default", "TALNEREN", "Код подтверждения операции: [#Code#]." });

            migrationBuilder.CreateIndex(
                name: "IX_Contact_BrandId",
                table: "Contact",
                column: "BrandId");

            // Unique, so a second brand with Code "default" is rejected by the database.
            migrationBuilder.CreateIndex(
                name: "IX_Brand_Code",
                table: "Brand",
                column: "Code",
                unique: true);

            // Restrict blocks deleting any Brand still referenced by a Contact.
            migrationBuilder.AddForeignKey(
                name: "FK_Contact_Brand_BrandId",
                table: "Contact",
                column: "BrandId",
                principalTable: "Brand",
                principalColumn: "Id",
                onDelete: ReferentialAction.Restrict);
        }

        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // Dropped first because the constraint points at Brand, which is dropped next.
            migrationBuilder.DropForeignKey(
                name: "FK_Contact_Brand_BrandId",
                table: "Contact");

            migrationBuilder.DropTable(
                name: "Brand");

            migrationBuilder.DropIndex(
                name: "IX_Contact_BrandId",
                table: "Contact");

            migrationBuilder.DropColumn(
                name: "BrandId",
                table: "Contact");

            migrationBuilder.CreateTable(
                name: "Setting",
                columns: table => new
                {
                    Id = table.Column<string>(nullable: false),
                    Value = table.Column<string>(nullable: true)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_Setting", x => x.Id);
                });

            // These rows are fixed values, not the data Setting held before Up ran.
            migrationBuilder.InsertData(
                table: "Setting",
                columns: new[] { "Id", "Value" },
                values: new object[,]
                {
                    { "PERSONAL_AREA_SMS_SENDER_NAME", "TALNEREN" },
                    { "PERSONAL_AREA_SMS_TEMPLATE", "Код подтверждения операции: [#Code#]." }
                });
        }
    }
}
