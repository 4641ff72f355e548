/*
 * Creates a Setting table of string key/value pairs and seeds three loyalty settings into it; Down
 * drops the table.
 */
using Microsoft.EntityFrameworkCore.Migrations;

namespace Talneren.Loyalty.Processing.Storage.Migrations
{
    public partial class AddLoyaltySetting : Migration
    {
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            migrationBuilder.CreateTable(
                name: "Setting",
                columns: table => new
                {
                    Id = table.Column<string>(nullable: false),
                    Value = table.Column<string>(nullable: true)
                },
                constraints: table =>
                {
                    // Id is the primary key, so each setting name can appear once and inserting a
                    // name that already exists fails.
                    table.PrimaryKey("PK_Setting", x => x.Id);
                });

            // Values are stored as text, so readers must parse numbers such as "1.0" themselves;
            // these rows match the HasData seed in the target model.
            migrationBuilder.InsertData(
                "Setting",
                new[] {"Id", "Value"},
                new object[,]
                {
                    {"BONUS_POINT_ACTIVATION_PERIOD", "14"},
                    {"MONEY_TO_BONUS_POINT_RATIO", "1.0"},
                    {"AVAILABLE_BONUSES_PERCENT", "100"}
                }
            );
        }

        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // Dropping the table also discards the seeded rows and any later changes to them.
            migrationBuilder.DropTable(
                name: "Setting");
        }
    }
}
