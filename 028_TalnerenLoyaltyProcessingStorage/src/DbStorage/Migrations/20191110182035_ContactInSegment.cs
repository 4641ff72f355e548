using System;
using Microsoft.EntityFrameworkCore.Migrations;

namespace Talneren.Loyalty.Processing.Storage.Migrations
{
    public partial class ContactInSegment : Migration
    {
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            migrationBuilder.DropColumn(name: "ContactIds", table: "ContactSegment");
            
            migrationBuilder.CreateTable(
                name: "ContactInSegment",
                columns: table => new
                {
                    ContactId = table.Column<Guid>(nullable: false),
                    SegmentId = table.Column<Guid>(nullable: false),

                },
                constraints: table => { table.PrimaryKey("PK_ContactInSegment", x => new { x.ContactId, x.SegmentId }); });
        }

        protected override void Down(MigrationBuilder migrationBuilder)
        {
            migrationBuilder.DropTable(name: "ContactInSegment");
            migrationBuilder.AddColumn<Guid[]>(
                name: "ContactIds",
                table: "ContactSegment",
                nullable: true
            );
        }
    }
}
