using System;
using System.Collections.Generic;
using System.Linq;
using Npgsql;
using Talneren.Loyalty.Achievements;
using Talneren.Loyalty.BpmOnline.Handlers;
using Talneren.Loyalty.BpmOnline.Services.License;
using Talneren.Loyalty.BpmOnline.Services.Promocodes;
using Talneren.Loyalty.IntegrationEvents.Card;
using Terrasoft.Core;
using Terrasoft.Core.Entities;
using Terrasoft.Core.Entities.Events;
using Xunit;

namespace Talneren.Loyalty.BpmOnline.Tests
{
    /// <summary>The package's storages on the Terrasoft stand-in, against a real PostgreSQL database of its own.</summary>
    public class TerrasoftPostgresTests : IDisposable
    {
        private readonly string _server;
        private readonly string _database = "bpmonline_test_" + Guid.NewGuid().ToString("N");
        private readonly UserConnection _userConnection;

        private class Listener : BaseEntityEventListener
        {
            public readonly List<Entity> Inserted = new List<Entity>();

            public override void OnInserted(object sender, EntityAfterEventArgs e) => Inserted.Add((Entity)sender);
        }

        public TerrasoftPostgresTests()
        {
            AppContext.SetSwitch("Npgsql.EnableLegacyTimestampBehavior", true);
            string Env(string name, string value) => Environment.GetEnvironmentVariable(name) ?? value;
            _server = $"Host={Env("DB_HOST", "localhost")};Port={Env("DB_PORT", "5432")};Username={Env("DB_USER", "postgres")};Password={Env("DB_PASSWORD", "postgres")}";
            Run(_server, $"CREATE DATABASE {_database}");
            Run(_server + ";Database=" + _database,
                "CREATE TABLE \"SmrEventLog\"(id bigserial PRIMARY KEY, type text, event text);" +
                "CREATE TABLE \"Contact\"(\"Id\" uuid PRIMARY KEY, \"Name\" text);" +
                "CREATE TABLE \"SmrPromocodePool\"(\"Id\" uuid PRIMARY KEY, \"CodePattern\" text, \"IsLimitValidity\" boolean, \"MaxCodesAmount\" int, \"ValidityOfPromocodes\" int);" +
                "CREATE TABLE \"SmrPromocode\"(\"Id\" uuid PRIMARY KEY, \"Code\" text, \"ContactId\" uuid REFERENCES \"Contact\"(\"Id\"), \"PoolId\" uuid REFERENCES \"SmrPromocodePool\"(\"Id\")," +
                " \"AchievementId\" uuid, \"StartDate\" timestamp, \"FinishDate\" timestamp, \"IsUsed\" boolean NOT NULL DEFAULT false);");
            _userConnection = new UserConnection(new AppConnection(_server + ";Database=" + _database));
        }

        [Fact]
        public void EventLog_KeepsEventsInOrderUntilDeleted()
        {
            var eventLog = new EventLog(_userConnection);
            eventLog.SaveEvent("CardCreated", new CardCreatedEvent { Number = "1" });
            eventLog.SaveEvent("CardUpdated", new CardUpdatedEvent { CardId = Guid.NewGuid() });

            var events = eventLog.GetEvents();
            Assert.Equal(new[] { "CardCreated", "CardUpdated" }, events.Select(e => e.Type));
            Assert.Contains("\"From\":\"bpm\"", events[0].Body);

            eventLog.DeleteEvent(events[0].Id);
            Assert.Equal("CardUpdated", eventLog.GetEvents().Single().Type);
        }

        [Fact]
        public void PromocodeService_GivesCodesThroughEntitiesThatRaiseEvents()
        {
            var listener = new Listener();
            _userConnection.AppConnection.EntityEventListeners.Add(listener);
            var contacts = new[] { Guid.NewGuid(), Guid.NewGuid() };
            var poolId = Guid.NewGuid();
            Run(_server + ";Database=" + _database,
                $"INSERT INTO \"Contact\" VALUES ('{contacts[0]}', 'a'), ('{contacts[1]}', 'b');" +
                $"INSERT INTO \"SmrPromocodePool\" VALUES ('{poolId}', 'P[0-9]{{3}}', true, 10, 7);");
            var storage = new PromocodeStorage(_userConnection);
            var service = new PromocodeService(storage, new GenerateCodeService());

            Assert.True(service.Give(contacts, poolId));

            var codes = storage.LoadPoolCodes(poolId);
            Assert.Equal(2, codes.Distinct().Count());
            Assert.All(codes, c => Assert.Matches("^P[0-9]{3}$", c));
            Assert.Equal(2, listener.Inserted.Count);
            var promocode = listener.Inserted[0];
            Assert.Equal("SmrPromocode", promocode.SchemaName);
            Assert.Equal(promocode.GetTypedColumnValue<DateTime>("StartDate").AddDays(7), promocode.GetTypedColumnValue<DateTime>("FinishDate"));

            var loaded = storage.GetPromocodes(new[] { promocode.PrimaryColumnValue }).Single();
            Assert.Equal(poolId, loaded.Pool.Id);
            storage.SetPromocodeUsed(loaded);
            Assert.Empty(((Achievements.IPromocodeStorage)storage).GetContactPromocodes(loaded.ContactId, Guid.Empty));

            var contactSchema = _userConnection.EntitySchemaManager.GetInstanceByName("SmrPromocode");
            Assert.True(contactSchema.Columns.FindByName("Contact").IsLookupType);
            Assert.Equal("Contact", contactSchema.Columns.FindByName("Contact").ReferenceSchema.Name);
            var esq = new EntitySchemaQuery(contactSchema);
            esq.AddAllSchemaColumns();
            var entity = esq.GetEntity(_userConnection, promocode.PrimaryColumnValue);
            Assert.Contains(entity.GetColumnDisplayValue(contactSchema.Columns.FindByName("Contact")), new[] { "a", "b" });
        }

        [Fact]
        public void LicenseService_RefusesWithNoLicenceSource()
        {
            Assert.False(new LicenseService(_userConnection).CheckLicense());
            Assert.Equal(0, new LicenseService(_userConnection).CountActiveContacts());
        }

        public void Dispose()
        {
            NpgsqlConnection.ClearAllPools();
            Run(_server, $"DROP DATABASE IF EXISTS {_database} WITH (FORCE)");
        }

        private static void Run(string connectionString, string sql)
        {
            using (var connection = new NpgsqlConnection(connectionString))
            {
                connection.Open();
                using (var command = new NpgsqlCommand(sql, connection))
                {
                    command.ExecuteNonQuery();
                }
            }
        }
    }
}
