/*
 * Moves contact-to-segment membership from the ContactSegment.ContactIds array column into a
 * separate ContactInSegment table keyed by contact and segment; Down reverses only the schema.
 */
using System;
using Microsoft.EntityFrameworkCore.Migrations;

namespace Talneren.Loyalty.Processing.Storage.Migrations
{
    public partial class ContactInSegment : Migration
    {
        protected override void Up(MigrationBuilder migrationBuilder)
        {

            
            migrationBuilder.CreateTable(
                name: "ContactInSegment",
                columns: table => new
                {
                    ContactId = table.Column<Guid>(nullable: false),
                    SegmentId = table.Column<Guid>(nullable: false),

                },
                constraints: table => { table.PrimaryKey("PK_ContactInSegment", x => new { x.ContactId, x.SegmentId }); });

            // Unnests each segment's array into rows. DISTINCT keeps repeated ids from violating
            // the composite key, and NULL elements are skipped: array [a, a, null] on segment s
            // yields one row (a, s).
            migrationBuilder.Sql(
                "INSERT INTO \"ContactInSegment\" (\"ContactId\", \"SegmentId\") " +
                "SELECT DISTINCT c.contact_id, s.\"Id\" FROM \"ContactSegment\" s " +
                "CROSS JOIN LATERAL unnest(s.\"ContactIds\") AS c(contact_id) " +
                "WHERE c.contact_id IS NOT NULL;");

            // Must run after the INSERT, which reads this column.
            migrationBuilder.DropColumn(name: "ContactIds", table: "ContactSegment");
        }

        protected override void Down(MigrationBuilder migrationBuilder)
        {
            migrationBuilder.DropTable(name: "ContactInSegment");
            // Re-added as nullable, so existing segments get NULL; no rows are copied back.
            migrationBuilder.AddColumn<Guid[]>(
                name: "ContactIds",
                table: "ContactSegment",
                nullable: true
            );
        }
    }
}
