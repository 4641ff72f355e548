/*
 * Recalculates recency, frequency and monetary values for every contact and writes back only those
 * that changed. Contacts are first loaded into a dictionary keyed by id. Purchases from a
 * configurable recent period are then attached through that dictionary, so this order is required.
 * The injected calculation service builds a new contact per entry, and the changed ones go to the
 * database as batched update statements.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Text;
using Common.Logging;
using Talneren.Loyalty.BpmOnline;
using Terrasoft.Core;
using Terrasoft.Core.Configuration;
using Terrasoft.Core.DB;
namespace Talneren.Loyalty.BpmOnline.Services.RFM
{
    public class RFMCalculateInitiationService : IRFMCalculateInitiationService
    {
        #region Constructors

        public RFMCalculateInitiationService(UserConnection userConnection, IRFMCalculateService calculateService)
        {
            _userConnection = userConnection;
            _calculateService = calculateService;
            _logger = LogManager.GetLogger("Loyalty");
        }

        #endregion
   
        #region Fields: Private
        
        private readonly UserConnection _userConnection;

        private readonly IRFMCalculateService _calculateService;

        private readonly ILog _logger;

        #endregion


        #region Methods: Public

        /// <summary>
        /// Выполняет пересчет RFM для всех контактов системы.
        /// </summary>
        public void CalculateForAllContacts()
        {
            // Any exception from loading, calculating or writing is logged and swallowed, so
            // callers see no error, and batches executed before a failure are not undone here.
            try
            {
                //Загружаем информацию о контактах
                IDictionary<Guid, Contact> contacts = LoadContacts();
                LoadPurchases(contacts);
                IList<Contact> updatedContacts = CalculateRFM(contacts);
                //Записываем Recency, Frequency, Monetary в контакты, значения которых отличаются от текущих
                UpdateContactsRFM(updatedContacts);
            }
            catch (Exception e)
            {
                _logger.Error("RFM calculation error", e);
            }
        }

        #endregion

        #region Methods: Private

        private IList<Contact> CalculateRFM(IDictionary<Guid, Contact> contacts)
        {            
            IList<Contact> updatedContacts = new List<Contact>(100);
            foreach (KeyValuePair<Guid, Contact> kvp in contacts)
            {
                // The service returns a new Contact rather than changing the one in the
                // dictionary, which keeps the old values available for the comparison below.
                Contact contact = _calculateService.CalculateRFM(kvp.Value);
                if (CheckValuesChanged(kvp.Value, contact))
                {
                    updatedContacts.Add(contact);
                }
            }
            return updatedContacts;
        }

        private bool CheckValuesChanged(Contact oldContact, Contact contact)
        {
            // Only the three measures are compared; segment ids are carried over and never cause
            // an update. Decimal equality ignores scale, so 100.0 and 100.00 count as equal.
            return oldContact.Recency != contact.Recency
                || oldContact.Frequency != contact.Frequency
                || oldContact.Monetary != contact.Monetary;
        }

        /// <summary>
        /// Загружает всех контактов с RFM-показателями.
        /// </summary>
        /// <returns>Контакты с хранимыми RFM-показателями.</returns>
        private IDictionary<Guid, Contact> LoadContacts()
        {
            var contacts = new Dictionary<Guid, Contact>();
            const bool withNoLock = true;
            var select = new Select(_userConnection)
                .From("Contact").Column("Id")
                .Column("SmrRecency").Column("SmrFrequency").Column("SmrMonetary");
            // The no-lock hints let rows being changed by other transactions be read uncommitted.
            select.SpecifyNoLockHints(withNoLock);
            using (DBExecutor dbExecutor = _userConnection.EnsureDBConnection())
            using (var reader = select.ExecuteReader(dbExecutor))
            {
                while (reader.Read())
                {
                    // Ordinals follow the column order above: 0 Id, 1 SmrRecency, 2 SmrFrequency,
                    // 3 SmrMonetary.
                    var contact = new Contact(reader.GetGuid(0), reader.GetInt32(1), reader.GetInt32(2), reader.GetDecimal(3));
                    contacts.Add(contact.Id, contact);
                }
            }
            return contacts;
        }

        private void LoadPurchases(IDictionary<Guid, Contact> contacts)
        {
            //Берем покупки на период, по умолчанию за последние 12 месяцев
            int rfmPeriod = SysSettings.GetValue(_userConnection, "SmrRFMPeriod", 12);
            // With the default of 12 months, the window starts exactly one year before the current
            // UTC moment, and purchases dated on or after that instant are kept.
            DateTime beginDate = DateTime.UtcNow.AddMonths(-rfmPeriod);
            const bool withNoLock = true;
            var select = (Select) new Select(_userConnection)
                .From("SmrPurchase")
                .Column("Id").Column("ContactId").Column("Date").Column("Total")
                .Where("Date").IsGreaterOrEqual(Column.Parameter(beginDate))
                .And("ContactId").Not().IsNull();
            select.SpecifyNoLockHints(withNoLock);
            using (DBExecutor dbExecutor = _userConnection.EnsureDBConnection())
            using (IDataReader reader = select.ExecuteReader(dbExecutor))
            {
                while (reader.Read())
                {
                    Guid contactId = reader.GetGuid(1);
                    var purchase = new Purchase(
                        reader.GetGuid(0),
                        reader.GetDateTime(2),
                        reader.GetDecimal(3));
                    // Purchases of contacts that were not loaded are dropped; rows with a null
                    // ContactId are already excluded by the query.
                    if (contacts.TryGetValue(contactId, out Contact contact))
                    {
                        contact.Purchases.Add(purchase);
                    }
                }
            }
        }

        private void UpdateContactsRFM(IList<Contact> contacts)
        {
            using (DBExecutor dbExecutor = _userConnection.EnsureDBConnection())
            {
                int i = 0;
                var stringBuilder = new StringBuilder();
                foreach (Contact contact in contacts)
                {
                    // Each contact becomes one standalone UPDATE statement, and the statements are
                    // separated by semicolons, so a whole batch goes to the database as a single
                    // query.
                    stringBuilder.Append(GetContactRFMUpdate(contact).GetSqlText());
                    stringBuilder.Append(';');
                    i++;
                    // Flushing every 500 statements bounds the size of one query; for 1203 changed
                    // contacts this sends two batches of 500 here and the remaining 203 after the
                    // loop.
                    if (i == 500)
                    {
                        new CustomQuery(_userConnection, stringBuilder.ToString()).Execute(dbExecutor);
                        i = 0;
                        stringBuilder.Clear();
                    }
                }
                // This skips the trailing call when the count was a multiple of 500 or the list
                // was empty, so no empty query is executed.
                if (i > 0)
                {
                    new CustomQuery(_userConnection, stringBuilder.ToString()).Execute(dbExecutor);
                }
            }
        }

        private Update GetContactRFMUpdate(Contact contact)
        {
            // Values are set with Column.Const rather than parameters, so the text from GetSqlText
            // carries them and stands alone when concatenated into a batch.
            return (Update) new Update(_userConnection, "Contact")
                .Set("SmrRecency", Column.Const(contact.Recency))
                .Set("SmrFrequency", Column.Const(contact.Frequency))
                .Set("SmrMonetary", Column.Const(contact.Monetary))
                .Where("Id").IsEqual(Column.Const(contact.Id));
        }

        #endregion
    }
}
