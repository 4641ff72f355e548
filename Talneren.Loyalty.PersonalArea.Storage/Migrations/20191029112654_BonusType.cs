/*
 * Adds bonus types to the loyalty schema as an Entity Framework Core migration for PostgreSQL. Up
 * creates a BonusType table seeded with one "main" row and adds a type reference to bonus charges,
 * bonus expenses and purchase payments. It then points every existing row at that main row. Down
 * removes the foreign keys, the table, the indexes and the columns, which discards every stored
 * type assignment. BuildTargetModel records the whole model as it stands after Up, including the
 * seeded blacklists and the default brand. The main row's id is written out in the column
 * defaults, the seed insert, the repair updates and the model description, and every copy must
 * hold the same value.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
using Microsoft.EntityFrameworkCore.Storage.ValueConversion;
using Npgsql.EntityFrameworkCore.PostgreSQL.Metadata;
using NpgsqlTypes;
using Talneren.Loyalty.PersonalArea.Domain;
using System;
using System.Text.Json;

namespace Talneren.Loyalty.PersonalArea.Storage.Migrations
{
    /// <summary>
    /// DbContext ties this migration to the DbStorage context. The Migration attribute gives its
    /// id: EF applies migrations in the order of their ids and records this id in the history table
    /// once Up has run, so the numeric prefix decides where this step falls relative to the others.
    /// </summary>
    [DbContext(typeof(DbStorage))]
    [Migration("20191029112654_BonusType")]
    public class BonusType : Migration
    {
        /// <summary>
        /// Code of the single seeded bonus type, used by the InsertData call in Up. It has to equal
        /// the "main" code in the BonusType HasData block of BuildTargetModel. If the two differ,
        /// the row in the database and the row in the model disagree, and the next model comparison
        /// would see a data change.
        /// </summary>
        private const string MainBonusTypeCode = "main";

        /// <summary>
        /// The order of steps carries weight. The type columns are added before BonusType exists,
        /// which works because no foreign key constrains them yet. The main row is inserted before
        /// any foreign key is created: PostgreSQL checks all existing rows when a foreign key is
        /// added, and every existing charge and expense already holds the main id through its
        /// column default.
        /// </summary>
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // Payment gets a nullable column with no default, so existing payments hold NULL here
            // until the last statement of Up fills them in. The model keeps the property as Guid?,
            // so later payments may still be saved without a type.
            migrationBuilder.AddColumn<Guid>(
                name: "BonusTypeId",
                table: "Payment",
                nullable: true);

            // Adding a non-null column with a default makes PostgreSQL fill every existing row
            // with that default. For example, a table of 500 expenses ends this step with 500 rows
            // that all reference the main id, and that is why the main row must exist before the
            // foreign key below is added.
            migrationBuilder.AddColumn<Guid>(
                name: "TypeId",
                table: "BonusExpense",
                nullable: false,
                defaultValue: Guid.Parse("68a2d90c-a55d-4921-a0d6-562202d3810d"));

            // Same default as for BonusExpense. The literal must equal the id of the seeded row,
            // or creating FK_BonusCharge_BonusType_TypeId would fail on the rows filled here.
            migrationBuilder.AddColumn<Guid>(
                name: "TypeId",
                table: "BonusCharge",
                nullable: false,
                defaultValue: Guid.Parse("68a2d90c-a55d-4921-a0d6-562202d3810d"));

            // Both columns are required. The model marks Id as generated on add, and EF fills a
            // Guid key of that kind on the client, so the column needs no database default.
            migrationBuilder.CreateTable(
                name: "BonusType",
                columns: table => new
                {
                    Id = table.Column<Guid>(nullable: false),
                    Code = table.Column<string>(nullable: false)
                },
                constraints: table =>
                {
                    // The key name given here is also the name PostgreSQL uses for the constraint.
                    // It must fit the 63-character identifier limit set by the model annotation.
                    table.PrimaryKey("PK_BonusType", x => x.Id);
                });

            // Seeds the one row that every existing charge, expense and payment will reference.
            // The id is fixed instead of generated so that the defaults, the updates and the model
            // description can all name it in advance.
            migrationBuilder.InsertData(
              table: "BonusType",
              columns: new[] { "Id", "Code" },
              values: new object[,]
              {
                { new Guid("68a2d90c-a55d-4921-a0d6-562202d3810d"), MainBonusTypeCode },
              });

            // One index per new foreign-key column lets the database find rows of a type without a
            // full scan. Among other things, PostgreSQL uses such an index when it checks cascade
            // and restrict rules on deleting a BonusType row.
            migrationBuilder.CreateIndex(
                name: "IX_Payment_BonusTypeId",
                table: "Payment",
                column: "BonusTypeId");

            // Index on the expense type column. It is dropped by this exact name in Down.
            migrationBuilder.CreateIndex(
                name: "IX_BonusExpense_TypeId",
                table: "BonusExpense",
                column: "TypeId");

            // Index on the charge type column. It is dropped by this exact name in Down.
            migrationBuilder.CreateIndex(
                name: "IX_BonusCharge_TypeId",
                table: "BonusCharge",
                column: "TypeId");

            // Unique index: a second row with code "main" fails with a unique violation, so a
            // lookup by code finds at most one type.
            migrationBuilder.CreateIndex(
                name: "IX_BonusType_Code",
                table: "BonusType",
                column: "Code",
                unique: true);

            // Cascade: deleting a BonusType row deletes every bonus charge of that type in the
            // same statement.
            migrationBuilder.AddForeignKey(
                name: "FK_BonusCharge_BonusType_TypeId",
                table: "BonusCharge",
                column: "TypeId",
                principalTable: "BonusType",
                principalColumn: "Id",
                onDelete: ReferentialAction.Cascade);

            // Cascade as for charges: deleting a type also deletes its expenses.
            migrationBuilder.AddForeignKey(
                name: "FK_BonusExpense_BonusType_TypeId",
                table: "BonusExpense",
                column: "TypeId",
                principalTable: "BonusType",
                principalColumn: "Id",
                onDelete: ReferentialAction.Cascade);

            // Restrict on payments works together with the two cascades. If a type is referenced
            // by even one payment, deleting it fails, and the whole delete is rolled back, so its
            // charges and expenses are not removed either. A type with no payments is deleted
            // together with all its charges and expenses.
            migrationBuilder.AddForeignKey(
                name: "FK_Payment_BonusType_BonusTypeId",
                table: "Payment",
                column: "BonusTypeId",
                principalTable: "BonusType",
                principalColumn: "Id",
                onDelete: ReferentialAction.Restrict);
            // Sets every charge whose type is NULL or the empty Guid to the main id. Identifiers
            // are double-quoted because EF created them in mixed case, and PostgreSQL folds
            // unquoted names to lower case. ISNULL is PostgreSQL's postfix null test. The empty
            // Guid is interpolated in its standard string form, which PostgreSQL reads as a uuid
            // literal. The update runs after the foreign key is in place, and the main row already
            // exists, so the constraint accepts it.
            migrationBuilder.Sql("update \"BonusCharge\" set \"TypeId\" = '68a2d90c-a55d-4921-a0d6-562202d3810d' "
                + $"where \"TypeId\" ISNULL or \"TypeId\" = '{Guid.Empty}';");
            // Same rule for expenses: NULL or empty-Guid types become the main id.
            migrationBuilder.Sql("update \"BonusExpense\" set \"TypeId\" = '68a2d90c-a55d-4921-a0d6-562202d3810d' "
                + $"where \"TypeId\" ISNULL or \"TypeId\" = '{Guid.Empty}';");
            // Because BonusTypeId was added without a default, every payment that existed before
            // this migration is NULL at this point. This statement gives all of them the main
            // type. After Up, no old payment is left untyped.
            migrationBuilder.Sql("update \"Payment\" set \"BonusTypeId\" = '68a2d90c-a55d-4921-a0d6-562202d3810d' "
                + $"where \"BonusTypeId\" ISNULL or \"BonusTypeId\" = '{Guid.Empty}';");
        }

        /// <summary>
        /// Down reverses Up. The foreign keys go first because PostgreSQL refuses to drop a table
        /// while constraints in other tables still reference it. Running Up again afterwards puts
        /// every row back on the main type, so any other type assignments made in between are not
        /// restored.
        /// </summary>
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            migrationBuilder.DropForeignKey(
                name: "FK_BonusCharge_BonusType_TypeId",
                table: "BonusCharge");

            migrationBuilder.DropForeignKey(
                name: "FK_BonusExpense_BonusType_TypeId",
                table: "BonusExpense");

            migrationBuilder.DropForeignKey(
                name: "FK_Payment_BonusType_BonusTypeId",
                table: "Payment");

            // Dropping the table also removes the seeded main row, and it can only succeed now
            // that the three foreign keys are gone.
            migrationBuilder.DropTable(
                name: "BonusType");

            // Each index is dropped by the name it received in Up, so renaming one there requires
            // the same rename here.
            migrationBuilder.DropIndex(
                name: "IX_Payment_BonusTypeId",
                table: "Payment");

            migrationBuilder.DropIndex(
                name: "IX_BonusExpense_TypeId",
                table: "BonusExpense");

            migrationBuilder.DropIndex(
                name: "IX_BonusCharge_TypeId",
                table: "BonusCharge");

            // Dropping the type columns discards every stored type assignment on payments,
            // expenses and charges. Nothing in Down keeps that data elsewhere.
            migrationBuilder.DropColumn(
                name: "BonusTypeId",
                table: "Payment");

            migrationBuilder.DropColumn(
                name: "TypeId",
                table: "BonusExpense");

            migrationBuilder.DropColumn(
                name: "TypeId",
                table: "BonusCharge");
        }



        /// <summary>
        /// Describes the complete model as it stands after Up, not the steps Up takes. Entities are
        /// named by type-name strings instead of CLR types, so this description stays fixed even if
        /// the domain classes change later. It covers tables this migration leaves untouched, such
        /// as the blacklists, brands and purchases, because it records the whole model.
        /// </summary>
        protected override void BuildTargetModel(ModelBuilder modelBuilder)
        {
            // SerialColumn makes integer keys use PostgreSQL serial columns. Every key in this
            // model is a Guid, so the setting affects none of the columns below.
            // MaxIdentifierLength 63 matches PostgreSQL's limit on identifier length, and EF
            // shortens generated constraint and index names to fit it.
            modelBuilder
                .HasAnnotation("Npgsql:ValueGenerationStrategy", NpgsqlValueGenerationStrategy.SerialColumn)
                .HasAnnotation("ProductVersion", "2.2.6-servicing-10079")
                .HasAnnotation("Relational:MaxIdentifierLength", 63);

            // Email blacklist entity, mapped to the EmailBlackList table. Each row holds one
            // required address string.
            modelBuilder.Entity("Talneren.Loyalty.PersonalArea.Domain.BlackListItemEmail", b =>
                {
                    b.Property<Guid>("Id")
                        .ValueGeneratedOnAdd();

                    b.Property<string>("Email")
                        .IsRequired();

                    b.HasKey("Id");

                    b.ToTable("EmailBlackList");

                    // Seed rows carry fixed ids so that EF can match each row between models.
                    // Changing an id shows up as a delete plus an insert rather than an update.
                    // Entries that differ only in letter case are listed as separate rows, since
                    // plain text equality in PostgreSQL is case-sensitive. Several entries are not
                    // complete addresses, so the column does not enforce any address format.
                    b.HasData(
                        new
                        {
                            Id = new Guid("8ddaec0e-546d-4e5f-880e-31b111b0cbe8"),
                            Email = "11111@mail.ru"
                        },
                        new
                        {
                            Id = new Guid("f020d181-a6a8-4ab9-9988-bf0d30fb078d"),
                            Email = "123@mail.ru"
                        },
                        new
                        {
                            Id = new Guid("6b6f7a1c-74ba-4f00-b61d-2027a2361cd6"),
                            Email = "1@1.RU"
                        },
                        new
                        {
                            Id = new Guid("64899090-b9cb-45c8-b81f-6a786b55c9de"),
                            Email = "585@585mail.ru"
                        },
                        new
                        {
                            Id = new Guid("ba953338-734f-4410-8bf6-ed6610ab9dca"),
                            Email = "1@mail.ru"
                        },
                        new
                        {
                            Id = new Guid("09c0fa5e-df8b-43e3-9019-fefa73dd1460"),
                            Email = "585@mail.ru"
                        },
                        new
                        {
                            Id = new Guid("65cccbd2-3d74-472b-bf82-2fee6c00c43f"),
                            Email = "0000@mail.ru"
                        },
                        new
                        {
                            Id = new Guid("ef81d7e7-9357-44f4-a104-9c98a7156637"),
                            Email = "12345@mail.ru"
                        },
                        new
                        {
                            Id = new Guid("cf1024f2-a725-43a2-b951-5a0dc1875a14"),
                            Email = "585gold@mail.ru"
                        },
                        new
                        {
                            Id = new Guid("6c7fcee4-6974-4bcb-85cb-1becbb6fc3b0"),
                            Email = "000@mail.ru"
                        },
                        new
                        {
                            Id = new Guid("590e47c4-f60e-4f6f-af51-a6391b6b1ff3"),
                            Email = "demo@example.com"
                        },
                        new
                        {
                            Id = new Guid("3104d9d0-8430-4ca7-9f57-79c3650ce2ea"),
                            Email = "00@mail.ru"
                        },
                        new
                        {
                            Id = new Guid("a008e0c3-d11f-4518-ab38-33a84e946b81"),
                            Email = "net@net.ru"
                        },
                        new
                        {
                            Id = new Guid("9a8e56d0-862a-4b45-b3cd-86b0f70e95aa"),
                            Email = "123456@mail.ru"
                        },
                        new
                        {
                            Id = new Guid("b3f61904-b1d2-4233-9e79-f9250ab3f19d"),
                            Email = "m@il.ru"
                        },
                        new
                        {
                            Id = new Guid("8b0489bb-3e69-466d-9495-44320655a673"),
                            Email = "mail.@mail.ru"
                        },
                        new
                        {
                            Id = new Guid("b25328cc-a6e0-46ba-b37f-b3e27b2f479a"),
                            Email = "mail@mail.ru"
                        },
                        new
                        {
                            Id = new Guid("5bde20c7-e8be-47ad-82e6-bfea53537734"),
                            Email = "mail@mail.mail"
                        },
                        new
                        {
                            Id = new Guid("9bd0457a-e710-4a62-ad00-3661a07218a4"),
                            Email = "mymail@mail.ru"
                        },
                        new
                        {
                            Id = new Guid("729f8362-c4bd-406f-a215-c65171c7c1ee"),
                            Email = "n@mail.ru"
                        },
                        new
                        {
                            Id = new Guid("f73af24e-eba1-42dd-8322-e42878f0f38f"),
                            Email = "1111@MAIL.RU"
                        },
                        new
                        {
                            Id = new Guid("b713f6d9-696d-4fd6-b315-4aa577d2450a"),
                            Email = "net@mail.ru"
                        },
                        new
                        {
                            Id = new Guid("a409d732-9332-4cdb-8aeb-570e7fbe7c6f"),
                            Email = "585@585.ru"
                        },
                        new
                        {
                            Id = new Guid("10c3c1b9-b68c-4199-a54a-2f4a502e380c"),
                            Email = "1@1.ru"
                        },
                        new
                        {
                            Id = new Guid("76ea225e-902b-4df0-ad3a-0a02e1100f20"),
                            Email = "net@ya.ru"
                        },
                        new
                        {
                            Id = new Guid("10827fbf-c002-49de-835a-6bca2d54bf91"),
                            Email = "net@yandex.ru"
                        },
                        new
                        {
                            Id = new Guid("564e21e3-11e8-4879-b3e1-14e7b0d2486c"),
                            Email = "No@mail.ru"
                        },
                        new
                        {
                            Id = new Guid("7df74881-9e42-4b8b-a228-321da0e7f6fd"),
                            Email = "no@no.ru"
                        },
                        new
                        {
                            Id = new Guid("90922213-3db7-4c48-9ccc-764c7d6b15b2"),
                            Email = "nomail@mail.ru"
                        },
                        new
                        {
                            Id = new Guid("c9600cd5-3b0a-47ac-a6e6-5197a0654abd"),
                            Email = "nomail@nomail.com"
                        },
                        new
                        {
                            Id = new Guid("bc1fa7ab-d999-4abc-9cf6-be6b5119dc5d"),
                            Email = "nomail@nomail.ru"
                        },
                        new
                        {
                            Id = new Guid("38e4c8ae-bfe7-4ed2-a14e-77155a6abf84"),
                            Email = "noname@legkomarket.ru"
                        },
                        new
                        {
                            Id = new Guid("3ff49f78-6f75-494c-bb92-0928285a0b00"),
                            Email = "noname@mail.ru"
                        },
                        new
                        {
                            Id = new Guid("ee1d8df0-7057-4245-a676-7149bc523c64"),
                            Email = "Nonnon@mail.ru"
                        },
                        new
                        {
                            Id = new Guid("b6edf2f2-86c4-40bf-ac54-25d39bdc86f2"),
                            Email = "not@mail.ru"
                        },
                        new
                        {
                            Id = new Guid("61d7b794-b714-492b-961e-11a33ae4d9b0"),
                            Email = "not@real.email"
                        },
                        new
                        {
                            Id = new Guid("2cd3f900-cc3f-43b1-95c6-58729493444a"),
                            Email = "not@real.ru"
                        },
                        new
                        {
                            Id = new Guid("0b51602b-be4f-4635-8849-cbf564cda2f9"),
                            Email = "notreal@mail.ru"
                        },
                        new
                        {
                            Id = new Guid("42ac9981-079f-4780-b103-721b647231e0"),
                            Email = "pisem@net.ru"
                        },
                        new
                        {
                            Id = new Guid("deabee4a-a30c-413f-a284-3bd4e4533399"),
                            Email = "QWERT@mail.ru"
                        },
                        new
                        {
                            Id = new Guid("c9db5866-8c3e-452b-827e-bd554d99829f"),
                            Email = "qwerty@mail.ru"
                        },
                        new
                        {
                            Id = new Guid("3d7d01c4-9a0e-4ffc-b1bd-388bacffecb0"),
                            Email = "shop@reee.ru"
                        },
                        new
                        {
                            Id = new Guid("4468ab69-083d-4106-b32d-a72467d13254"),
                            Email = "unknown@site.ru"
                        },
                        new
                        {
                            Id = new Guid("d13bde66-e9b9-49fe-a980-6b9a80d2b234"),
                            Email = "1@1"
                        },
                        new
                        {
                            Id = new Guid("0d73a9e4-9343-4611-8c60-3d0a9db4d6cb"),
                            Email = "q@q"
                        },
                        new
                        {
                            Id = new Guid("c104422a-0515-4242-b984-b20da47bc3cd"),
                            Email = "fale@fake.ru"
                        },
                        new
                        {
                            Id = new Guid("8340d726-ab36-4d3b-bc4d-e5b0f5b953dc"),
                            Email = "test@test.test"
                        });
                });

            // Phone blacklist entity, mapped to the PhoneBlackList table. Each row holds one
            // required phone string.
            modelBuilder.Entity("Talneren.Loyalty.PersonalArea.Domain.BlackListItemPhone", b =>
                {
                    b.Property<Guid>("Id")
                        .ValueGeneratedOnAdd();

                    b.Property<string>("Phone")
                        .IsRequired();

                    b.HasKey("Id");

                    b.ToTable("PhoneBlackList");

                    // Every seeded phone is eleven digits beginning with 7, with no plus sign,
                    // spaces or separators. These are plain strings, so a number written any other
                    // way does not equal any entry here.
                    b.HasData(
                        new
                        {
                            Id = new Guid("3a24ac40-93fc-4e8a-b33d-a34d8c942735"),
                            Phone = "70000000000"
                        },
                        new
                        {
                            Id = new Guid("06e088c6-aaf2-4eb2-a078-f67512659d30"),
                            Phone = "71111111111"
                        },
                        new
                        {
                            Id = new Guid("1d8754cc-0683-43b1-8f80-122c5a5c2867"),
                            Phone = "71234567890"
                        },
                        new
                        {
                            Id = new Guid("0adeee34-12c7-4160-87b7-ca4fbe34d8c5"),
                            Phone = "72222222222"
                        },
                        new
                        {
                            Id = new Guid("a5a38eb6-fd8d-4884-873d-392a21890e76"),
                            Phone = "72222224545"
                        },
                        new
                        {
                            Id = new Guid("74460467-f961-4842-b990-ba4e84cd408d"),
                            Phone = "73333333333"
                        },
                        new
                        {
                            Id = new Guid("fad8c7d5-21c2-40df-8d67-4a0946b506bb"),
                            Phone = "74444444444"
                        },
                        new
                        {
                            Id = new Guid("e2c7f82c-73fb-4f3e-bf2f-a97e1e882ffa"),
                            Phone = "75346456456"
                        },
                        new
                        {
                            Id = new Guid("8545c66a-283d-408b-aeb0-526770edb88a"),
                            Phone = "75555555555"
                        },
                        new
                        {
                            Id = new Guid("975915d9-7670-44bc-b283-693702a98e8b"),
                            Phone = "76666666666"
                        },
                        new
                        {
                            Id = new Guid("70b067c6-d79c-45b4-8577-abe39999ed7c"),
                            Phone = "77777777777"
                        },
                        new
                        {
                            Id = new Guid("0d562a66-3e80-4738-812e-343fe068416c"),
                            Phone = "77908456896"
                        },
                        new
                        {
                            Id = new Guid("f3586923-f1f7-412c-a9be-a613517af28a"),
                            Phone = "78888888888"
                        },
                        new
                        {
                            Id = new Guid("dc462947-5d9e-4897-8dd2-33300a4edc05"),
                            Phone = "79000010000"
                        },
                        new
                        {
                            Id = new Guid("ea20d8cf-a979-43fe-84d6-668aaecac3df"),
                            Phone = "79111111111"
                        },
                        new
                        {
                            Id = new Guid("4b7d29ea-0507-4a4d-b733-855ddda825ae"),
                            Phone = "79123456789"
                        },
                        new
                        {
                            Id = new Guid("42340b25-5504-4dab-86da-09bd122fe66c"),
                            Phone = "79151234567"
                        },
                        new
                        {
                            Id = new Guid("db1dadb5-b60c-40b9-a903-b268d565eb90"),
                            Phone = "79222222222"
                        },
                        new
                        {
                            Id = new Guid("909e61e1-0571-4a0a-9747-5224fea15632"),
                            Phone = "79333333333"
                        },
                        new
                        {
                            Id = new Guid("5c7d45d9-2534-48ba-92b4-dd5525f6f0de"),
                            Phone = "79444444444"
                        },
                        new
                        {
                            Id = new Guid("86b9f404-3fe0-4ff8-9ceb-aba689a179eb"),
                            Phone = "79555555555"
                        },
                        new
                        {
                            Id = new Guid("644d540c-e932-4dd2-a21c-cfa8dd153ad5"),
                            Phone = "79666666666"
                        },
                        new
                        {
                            Id = new Guid("2357a85a-d500-456d-8702-a2c598d2059b"),
                            Phone = "79777777777"
                        },
                        new
                        {
                            Id = new Guid("337ae94c-89f7-4d4a-81e6-1a7fd8ee3d15"),
                            Phone = "79880000000"
                        },
                        new
                        {
                            Id = new Guid("9d519145-10e7-46b2-bbe9-1bd43612edb4"),
                            Phone = "79888888888"
                        },
                        new
                        {
                            Id = new Guid("dede7c96-d851-4e29-a294-23887820daf0"),
                            Phone = "79995555555"
                        },
                        new
                        {
                            Id = new Guid("3e869719-9f30-4869-b613-71b207c9b5c2"),
                            Phone = "79999999999"
                        },
                        new
                        {
                            Id = new Guid("25f9a46a-b3e8-4d14-88a9-dbc65ebcd7b5"),
                            Phone = "78005553535"
                        },
                        new
                        {
                            Id = new Guid("aed051a4-36c5-4674-85bc-819e7d4dbce4"),
                            Phone = "78004453535"
                        });
                });

            // Bonus charge: an amount valid between StartDate and FinishDate, tied to a contact
            // and optionally to a promotion and a purchase. Each foreign key has its own index.
            modelBuilder.Entity("Talneren.Loyalty.PersonalArea.Domain.BonusCharge", b =>
                {
                    b.Property<Guid>("Id")
                        .ValueGeneratedOnAdd();

                    b.Property<double>("Amount");

                    b.Property<Guid>("ContactId");

                    b.Property<DateTime>("FinishDate");

                    b.Property<Guid?>("PromotionId");

                    b.Property<Guid?>("PurchaseId");

                    b.Property<DateTime>("StartDate");

                    // TypeId is a non-nullable Guid here, matching the non-null column with a
                    // default that Up adds.
                    b.Property<Guid>("TypeId");

                    b.HasKey("Id");

                    b.HasIndex("ContactId");

                    b.HasIndex("PromotionId");

                    b.HasIndex("PurchaseId");

                    b.HasIndex("TypeId");

                    b.ToTable("BonusCharge");
                });

            // Bonus expense. Unlike a charge, its contact is optional, so an expense can exist
            // without any contact. The index on Date lets the database find expenses by date
            // without scanning the whole table.
            modelBuilder.Entity("Talneren.Loyalty.PersonalArea.Domain.BonusExpense", b =>
                {
                    b.Property<Guid>("Id")
                        .ValueGeneratedOnAdd();

                    b.Property<double>("Amount");

                    b.Property<Guid?>("ContactId");

                    b.Property<DateTime>("Date");

                    b.Property<Guid?>("PurchaseId");

                    // Required type reference, added by Up with the main id as its default.
                    b.Property<Guid>("TypeId");

                    b.HasKey("Id");

                    b.HasIndex("ContactId");

                    b.HasIndex("Date");

                    b.HasIndex("PurchaseId");

                    b.HasIndex("TypeId");

                    b.ToTable("BonusExpense");
                });

            // BonusType as created by Up. The seed below must equal the InsertData call in Up in
            // both id and code. Otherwise the model and the database disagree about the row.
            modelBuilder.Entity("Talneren.Loyalty.PersonalArea.Domain.BonusType", b =>
                {
                    b.Property<Guid>("Id")
                        .ValueGeneratedOnAdd();

                    b.Property<string>("Code")
                        .IsRequired();

                    b.HasKey("Id");

                    // The unique index on Code matches IX_BonusType_Code created in Up.
                    b.HasIndex("Code")
                        .IsUnique();

                    b.ToTable("BonusType");

                    b.HasData(
                        new
                        {
                            Id = new Guid("68a2d90c-a55d-4921-a0d6-562202d3810d"),
                            Code = "main"
                        });
                });

            // Brand holds SMS settings. Code is required and unique. SmsSenderName and SmsTemplate
            // are optional.
            modelBuilder.Entity("Talneren.Loyalty.PersonalArea.Domain.Brand", b =>
                {
                    b.Property<Guid>("Id")
                        .ValueGeneratedOnAdd();

                    b.Property<string>("Code")
                        .IsRequired();

                    b.Property<string>("SmsSenderName");

                    b.Property<string>("SmsTemplate");

                    b.HasKey("Id");

                    b.HasIndex("Code")
                        .IsUnique();

                    b.ToTable("Brand");

                    // Seeds a default brand with a fixed id. Its template contains the [#Code#]
                    // placeholder where a confirmation code is expected to be inserted.
                    b.HasData(
                        new
                        {
                            Id = new Guid("fa2e8409-c20e-464b-a034-16024a39a3d7"),
                            Code = "default",
                            SmsSenderName = "TALNEREN",
                            SmsTemplate = "Код подтверждения операции: [#Code#]."
                        });
                });

            // Loyalty card. Number is required and unique, so the same card number cannot be
            // stored twice. ContactId is optional, so a card can exist without being assigned to a
            // contact. State is stored as an integer.
            modelBuilder.Entity("Talneren.Loyalty.PersonalArea.Domain.Card", b =>
                {
                    b.Property<Guid>("Id")
                        .ValueGeneratedOnAdd();

                    b.Property<Guid?>("ContactId");

                    b.Property<bool>("IsMain");

                    b.Property<string>("Number")
                        .IsRequired();

                    b.Property<int>("State");

                    b.HasKey("Id");

                    b.HasIndex("ContactId");

                    b.HasIndex("Number")
                        .IsUnique();

                    b.ToTable("Card");
                });

            // Contact record. Email, Phone and ExternalId are indexed but not unique, so several
            // contacts may share any of them. Birthday, Gender and RegistrationDate are nullable.
            modelBuilder.Entity("Talneren.Loyalty.PersonalArea.Domain.Contact", b =>
                {
                    b.Property<Guid>("Id")
                        .ValueGeneratedOnAdd();

                    b.Property<DateTime?>("Birthday");

                    b.Property<Guid?>("BrandId");

                    b.Property<string>("Code");

                    // CustomFields is a string property stored as PostgreSQL jsonb. The database
                    // parses the text on write and rejects anything that is not valid JSON.
                    b.Property<string>("CustomFields")
                        .HasColumnType("jsonb");

                    b.Property<string>("Email");

                    b.Property<string>("ExternalId");

                    b.Property<int?>("Gender");

                    b.Property<string>("Phone");

                    b.Property<bool>("PhoneConfirmed");

                    b.Property<DateTime?>("RegistrationDate");

                    b.Property<Guid?>("RegistrationPlaceId");

                    b.HasKey("Id");

                    b.HasIndex("BrandId");

                    b.HasIndex("Email");

                    b.HasIndex("ExternalId");

                    b.HasIndex("Phone");

                    b.HasIndex("RegistrationPlaceId");

                    b.ToTable("Contact");
                });

            // Product catalogue entry. Code is unique and both Code and Name are required.
            modelBuilder.Entity("Talneren.Loyalty.PersonalArea.Domain.Product", b =>
                {
                    b.Property<Guid>("Id")
                        .ValueGeneratedOnAdd();

                    b.Property<string>("Code")
                        .IsRequired();

                    b.Property<string>("Name")
                        .IsRequired();

                    b.HasKey("Id");

                    b.HasIndex("Code")
                        .IsUnique();

                    b.ToTable("Product");
                });

            // Promotion. Only Name is required. Charges may reference a promotion optionally.
            modelBuilder.Entity("Talneren.Loyalty.PersonalArea.Domain.Promotion", b =>
                {
                    b.Property<Guid>("Id")
                        .ValueGeneratedOnAdd();

                    b.Property<string>("Description");

                    b.Property<string>("Name")
                        .IsRequired();

                    b.HasKey("Id");

                    b.ToTable("Promotion");
                });

            // Purchase. ExternalId is required and indexed, but not unique. Contact and shop are
            // optional references.
            modelBuilder.Entity("Talneren.Loyalty.PersonalArea.Domain.Purchase", b =>
                {
                    b.Property<Guid>("Id")
                        .ValueGeneratedOnAdd();

                    b.Property<Guid?>("ContactId");

                    b.Property<DateTime>("Date");

                    b.Property<string>("ExternalId")
                        .IsRequired();

                    b.Property<string>("Number");

                    b.Property<Guid?>("ShopId");

                    b.HasKey("Id");

                    b.HasIndex("ContactId");

                    b.HasIndex("ExternalId");

                    b.HasIndex("ShopId");

                    b.ToTable("Purchase");
                });

            // Shop. Code is unique. A shop can be both a purchase location and a contact's
            // registration place.
            modelBuilder.Entity("Talneren.Loyalty.PersonalArea.Domain.Shop", b =>
                {
                    b.Property<Guid>("Id")
                        .ValueGeneratedOnAdd();

                    b.Property<string>("Code")
                        .IsRequired();

                    b.Property<string>("Name")
                        .IsRequired();

                    b.HasKey("Id");

                    b.HasIndex("Code")
                        .IsUnique();

                    b.ToTable("Shop");
                });

            // Relationships of bonus charges. The contact link is required and cascades, so
            // deleting a contact deletes all of its charges. The promotion and purchase links are
            // optional.
            modelBuilder.Entity("Talneren.Loyalty.PersonalArea.Domain.BonusCharge", b =>
                {
                    b.HasOne("Talneren.Loyalty.PersonalArea.Domain.Contact", "Contact")
                        .WithMany()
                        .HasForeignKey("ContactId")
                        .OnDelete(DeleteBehavior.Cascade);

                    b.HasOne("Talneren.Loyalty.PersonalArea.Domain.Promotion", "Promotion")
                        .WithMany()
                        .HasForeignKey("PromotionId");

                    b.HasOne("Talneren.Loyalty.PersonalArea.Domain.Purchase", "Purchase")
                        .WithMany()
                        .HasForeignKey("PurchaseId");

                    // Cascade on the type link matches FK_BonusCharge_BonusType_TypeId in Up.
                    b.HasOne("Talneren.Loyalty.PersonalArea.Domain.BonusType", "Type")
                        .WithMany()
                        .HasForeignKey("TypeId")
                        .OnDelete(DeleteBehavior.Cascade);
                });

            // Relationships of bonus expenses. The contact and purchase links are both optional,
            // so no cascade from Contact is declared here.
            modelBuilder.Entity("Talneren.Loyalty.PersonalArea.Domain.BonusExpense", b =>
                {
                    b.HasOne("Talneren.Loyalty.PersonalArea.Domain.Contact", "Contact")
                        .WithMany()
                        .HasForeignKey("ContactId");

                    b.HasOne("Talneren.Loyalty.PersonalArea.Domain.Purchase", "Purchase")
                        .WithMany()
                        .HasForeignKey("PurchaseId");

                    // Cascade on the type link matches FK_BonusExpense_BonusType_TypeId in Up.
                    b.HasOne("Talneren.Loyalty.PersonalArea.Domain.BonusType", "Type")
                        .WithMany()
                        .HasForeignKey("TypeId")
                        .OnDelete(DeleteBehavior.Cascade);
                });

            // A card's contact link is optional, which matches the nullable ContactId above.
            modelBuilder.Entity("Talneren.Loyalty.PersonalArea.Domain.Card", b =>
                {
                    b.HasOne("Talneren.Loyalty.PersonalArea.Domain.Contact", "Contact")
                        .WithMany()
                        .HasForeignKey("ContactId");
                });

            // Contact references an optional brand and an optional registration shop, and it owns
            // its address, name and subscriptions.
            modelBuilder.Entity("Talneren.Loyalty.PersonalArea.Domain.Contact", b =>
                {
                    b.HasOne("Talneren.Loyalty.PersonalArea.Domain.Brand", "Brand")
                        .WithMany()
                        .HasForeignKey("BrandId");

                    b.HasOne("Talneren.Loyalty.PersonalArea.Domain.Shop", "RegistrationPlace")
                        .WithMany()
                        .HasForeignKey("RegistrationPlaceId");

                    // Address is an owned type stored in the Contact table itself, keyed by
                    // ContactId. Its fields are columns of the contact row, not a separate table,
                    // and they are removed when the contact is deleted.
                    b.OwnsOne("Talneren.Loyalty.PersonalArea.Domain.ContactAddress", "Address", b1 =>
                        {
                            b1.Property<Guid>("ContactId");

                            b1.Property<string>("Address");

                            b1.Property<string>("City");

                            b1.Property<string>("Country");

                            b1.HasKey("ContactId");

                            b1.ToTable("Contact");

                            b1.HasOne("Talneren.Loyalty.PersonalArea.Domain.Contact")
                                .WithOne("Address")
                                .HasForeignKey("Talneren.Loyalty.PersonalArea.Domain.ContactAddress", "ContactId")
                                .OnDelete(DeleteBehavior.Cascade);
                        });

                    // Name is also stored in the Contact row, like Address, with ContactId as its
                    // key.
                    b.OwnsOne("Talneren.Loyalty.PersonalArea.Domain.Name", "Name", b1 =>
                        {
                            b1.Property<Guid>("ContactId");

                            b1.Property<string>("FirstName");

                            b1.Property<string>("MiddleName");

                            b1.Property<string>("Surname");

                            b1.HasKey("ContactId");

                            b1.ToTable("Contact");

                            b1.HasOne("Talneren.Loyalty.PersonalArea.Domain.Contact")
                                .WithOne("Name")
                                .HasForeignKey("Talneren.Loyalty.PersonalArea.Domain.Name", "ContactId")
                                .OnDelete(DeleteBehavior.Cascade);
                        });

                    // Subscriptions live in their own table with the composite key (ContactId,
                    // Id). Each subscription belongs to exactly one contact, and deleting the
                    // contact cascades to its subscriptions. Channel, Status and Type are stored
                    // as integers; Reason is nullable.
                    b.OwnsMany("Talneren.Loyalty.PersonalArea.Domain.Subscription", "Subscriptions", b1 =>
                        {
                            b1.Property<Guid>("ContactId");

                            b1.Property<Guid>("Id");

                            b1.Property<string>("Category");

                            b1.Property<int>("Channel");

                            b1.Property<int?>("Reason");

                            b1.Property<string>("Source");

                            b1.Property<int>("Status");

                            b1.Property<int>("Type");

                            b1.HasKey("ContactId", "Id");

                            b1.ToTable("Subscription");

                            b1.HasOne("Talneren.Loyalty.PersonalArea.Domain.Contact")
                                .WithMany("Subscriptions")
                                .HasForeignKey("ContactId")
                                .OnDelete(DeleteBehavior.Cascade);
                        });
                });

            // A purchase references an optional contact and an optional shop, and it owns its
            // payments and product lines.
            modelBuilder.Entity("Talneren.Loyalty.PersonalArea.Domain.Purchase", b =>
                {
                    b.HasOne("Talneren.Loyalty.PersonalArea.Domain.Contact", "Contact")
                        .WithMany()
                        .HasForeignKey("ContactId");

                    b.HasOne("Talneren.Loyalty.PersonalArea.Domain.Shop", "Shop")
                        .WithMany()
                        .HasForeignKey("ShopId");

                    // Payments are owned by a purchase and stored in the Payment table with the
                    // key (PurchaseId, Id). They are deleted together with their purchase.
                    b.OwnsMany("Talneren.Loyalty.PersonalArea.Domain.Payment", "Payments", b1 =>
                        {
                            b1.Property<Guid>("PurchaseId");

                            b1.Property<Guid>("Id");

                            b1.Property<double>("Amount");

                            // Optional bonus type added by this migration. Up fills it with the
                            // main id for payments that already existed.
                            b1.Property<Guid?>("BonusTypeId");

                            b1.Property<int>("Type");

                            b1.HasKey("PurchaseId", "Id");

                            b1.HasIndex("BonusTypeId");

                            b1.ToTable("Payment");

                            // No delete behaviour is set here. In the database, the foreign key
                            // created in Up uses Restrict, so a type that any payment uses cannot
                            // be deleted.
                            b1.HasOne("Talneren.Loyalty.PersonalArea.Domain.BonusType", "BonusType")
                                .WithMany()
                                .HasForeignKey("BonusTypeId");

                            b1.HasOne("Talneren.Loyalty.PersonalArea.Domain.Purchase")
                                .WithMany("Payments")
                                .HasForeignKey("PurchaseId")
                                .OnDelete(DeleteBehavior.Cascade);
                        });

                    // Product lines of a purchase, stored in PurchaseProduct with the key
                    // (PurchaseId, Id). Index is an integer that stores the line's position;
                    // Amount and Quantity are doubles.
                    b.OwnsMany("Talneren.Loyalty.PersonalArea.Domain.PurchaseProduct", "Products", b1 =>
                        {
                            b1.Property<Guid>("PurchaseId");

                            b1.Property<Guid>("Id");

                            b1.Property<double>("Amount");

                            b1.Property<int>("Index");

                            b1.Property<Guid>("ProductId");

                            b1.Property<double>("Quantity");

                            b1.HasKey("PurchaseId", "Id");

                            b1.HasIndex("ProductId");

                            b1.ToTable("PurchaseProduct");

                            // Cascade from Product: deleting a catalogue product also removes
                            // every purchase line that references it, which shortens those
                            // purchases' line lists.
                            b1.HasOne("Talneren.Loyalty.PersonalArea.Domain.Product", "Product")
                                .WithMany()
                                .HasForeignKey("ProductId")
                                .OnDelete(DeleteBehavior.Cascade);

                            // Product lines are deleted together with their owning purchase.
                            b1.HasOne("Talneren.Loyalty.PersonalArea.Domain.Purchase")
                                .WithMany("Products")
                                .HasForeignKey("PurchaseId")
                                .OnDelete(DeleteBehavior.Cascade);
                        });
                });
        }
    }
}
