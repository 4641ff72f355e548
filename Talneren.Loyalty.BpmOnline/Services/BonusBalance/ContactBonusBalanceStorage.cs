/*
 * Reads and writes SmrBonusBalance rows, which hold a contact's current and total amounts for one
 * bonus type. Each save chooses between an insert and an update: IsFirstCalculation decides when
 * it is set, otherwise a count query checks whether a row already exists for that contact and
 * type. The bulk save joins the SQL text of up to 500 statements per batch and runs each batch as
 * one CustomQuery over a single ensured connection. Reads use no-lock hints, convert amounts to
 * double, and group rows by contact or by type depending on the method.
 */
using Talneren.Loyalty.Achievements;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;
using Terrasoft.Common;
using Terrasoft.Core;
using Terrasoft.Core.DB;

namespace Talneren.Loyalty.BpmOnline.Services.BonusBalance
{
    public class ContactBonusBalanceStorage : IBonusBalanceStorage
    {
        private readonly UserConnection _userConnection;

        public ContactBonusBalanceStorage(UserConnection userConnection)
        {
            _userConnection = userConnection;
        }

        public void Save(IList<ContactBalanceDto> balances)
        {
            // All statements, including any existence checks they need, are built before the
            // connection block is entered. An empty list produces no batches, so nothing is
            // executed.
            var queries = GetContactBalanceSaveQueries(balances);

            using (var dbExecutor = _userConnection.EnsureDBConnection())
            {
                foreach (var query in queries)
                {
                    new CustomQuery(_userConnection, query).Execute(dbExecutor);
                }
            }
        }

        public void Save(ContactBalanceDto balance)
        {
            // The single save executes the chosen insert or update directly and does not use the
            // batching path.
            var command = GetContactBalanceSaveCommand(balance);
            command.Execute();
        }

        /// <summary>
        /// Example: 1,200 balances give batches of 500, 500 and 200. The count resets after each
        /// full batch, and the final check adds the remainder, so exactly 1,000 balances give two
        /// batches and no empty one.
        /// </summary>
        private List<string> GetContactBalanceSaveQueries(IList<ContactBalanceDto> balances)
        {
            int count = 0;
            var queriesList = new List<string>();
            var queries = new StringBuilder();

            foreach (var info in balances)
            {
                // Only the rendered SQL text is kept, with a semicolon after each statement so a
                // batch can run as one text query.
                queries.Append(GetContactBalanceSaveQuery(info).GetSqlText());
                queries.Append(";");

                count++;

                if (count == 500)
                {
                    count = 0;
                    queriesList.Add(queries.ToString());

                    queries.Clear();
                }
            }

            if (count > 0)
            {
                queriesList.Add(queries.ToString());
            }

            return queriesList;
        }

        /// <summary>
        /// True means insert, false means update, and null falls back to a database lookup. In the
        /// bulk path, earlier statements in the same list have not run yet when a lookup happens.
        /// So two unflagged balances for the same new contact and type both become inserts.
        /// </summary>
        private ISqlGenerating GetContactBalanceSaveQuery(ContactBalanceDto contactBalance)
        {
            if (contactBalance.IsFirstCalculation != null)
            {
                if ((bool)contactBalance.IsFirstCalculation)
                {
                    return GetContactBalanceInsert(contactBalance);
                }
                else
                {
                    return GetContactBalanceUpdate(contactBalance);
                }
            }

            if (!CheckContactBalanceExist(contactBalance.ContactId, contactBalance.TypeId))
            {
                return GetContactBalanceInsert(contactBalance);
            }
            else
            {
                return GetContactBalanceUpdate(contactBalance);
            }
        }

        /// <summary>
        /// Same decision as GetContactBalanceSaveQuery, but it returns an executable command.
        /// Insert and Update both satisfy either return type.
        /// </summary>
        private IDBCommand GetContactBalanceSaveCommand(ContactBalanceDto contactBalance)
        {
            if (contactBalance.IsFirstCalculation != null)
            {
                if ((bool)contactBalance.IsFirstCalculation)
                {
                    return GetContactBalanceInsert(contactBalance);
                }
                else
                {
                    return GetContactBalanceUpdate(contactBalance);
                }
            }

            if (!CheckContactBalanceExist(contactBalance.ContactId, contactBalance.TypeId))
            {
                return GetContactBalanceInsert(contactBalance);
            }
            else
            {
                return GetContactBalanceUpdate(contactBalance);
            }
        }

        /// <summary>
        /// Any count above zero means a row exists. Unlike the insert and update statements, the
        /// contact and type are bound here as parameters.
        /// </summary>
        private bool CheckContactBalanceExist(Guid contactId, Guid typeId)
        {
            var select = new Select(_userConnection)
                .From("SmrBonusBalance")
                    .Top(1)
                    .Column(Func.Count("Id")) as Select;

            select = select
                .Where("ContactId").IsEqual(Column.Parameter(contactId))
                .And("TypeId").IsEqual(Column.Parameter(typeId)) as Select;
            select.SpecifyNoLockHints();
            var count = select.ExecuteScalar<int>();
            return count > 0;
        }

        /// <summary>
        /// Updates every row with this contact and type. The double-to-decimal casts throw
        /// OverflowException for NaN, infinity or values beyond the decimal range.
        /// </summary>
        private Update GetContactBalanceUpdate(ContactBalanceDto contactBalance)
        {
            var update = new Update(_userConnection, "SmrBonusBalance")
                .Set("CurrentAmount", Column.Const((decimal)contactBalance.Balance))
                .Set("TotalAmount", Column.Const((decimal)contactBalance.TotalBalance)) as Update;

            update = update
                .Where("ContactId").IsEqual(Column.Const(contactBalance.ContactId))
                .And("TypeId").IsEqual(Column.Const(contactBalance.TypeId)) as Update;

            return update;
        }

        /// <summary>
        /// Only ContactId, TypeId and the two amounts are set; Id is not assigned here.
        /// </summary>
        private Insert GetContactBalanceInsert(ContactBalanceDto contactBalance)
        {
            var insert = new Insert(_userConnection)
                .Into("SmrBonusBalance")
                .Set("ContactId", Column.Const(contactBalance.ContactId))
                .Set("TypeId", Column.Const(contactBalance.TypeId))
                .Set("CurrentAmount", Column.Const((decimal)contactBalance.Balance))
                .Set("TotalAmount", Column.Const((decimal)contactBalance.TotalBalance));

            return insert;
        }

        /// <summary>
        /// Returns every row that has both ids, grouped by contact, so a contact with three bonus
        /// types gets a list of three. An empty table gives an empty dictionary.
        /// </summary>
        public IDictionary<Guid, IList<ContactBalanceDto>> GetAll()
        {
            var contactBalances = new Dictionary<Guid, IList<ContactBalanceDto>>();

            var select = new Select(_userConnection)
                .From("SmrBonusBalance")
                .Column("ContactId")
                .Column("TypeId")
                .Column("CurrentAmount")
                .Column("TotalAmount")
                .Where("ContactId").Not().IsNull()
                .And("TypeId").Not().IsNull() as Select;

            select.SpecifyNoLockHints();

            using (var dbExecutor = _userConnection.EnsureDBConnection())
            {
                using (var reader = select.ExecuteReader(dbExecutor))
                {
                    while (reader.Read())
                    {
                        var contactBalance = new ContactBalanceDto
                        {
                            ContactId = reader.GetGuid(0),
                            TypeId = reader.GetGuid(1),
                            Balance = Convert.ToDouble(reader.GetValue(2)),
                            TotalBalance = Convert.ToDouble(reader.GetValue(3))
                        };

                        // The first row for a contact creates its list; later rows for the same
                        // contact append to it.
                        if (!contactBalances.TryGetValue(contactBalance.ContactId, out var balancesList))
                        {
                            balancesList = new List<ContactBalanceDto>();
                            contactBalances.Add(contactBalance.ContactId, balancesList);
                        }

                        balancesList.Add(contactBalance);
                    }
                }
            }

            return contactBalances;
        }

        /// <summary>
        /// Only non-zero current amounts of the requested types are returned, and they are grouped
        /// by type rather than by contact. A type with no such balances has no key at all.
        /// </summary>
        public IDictionary<Guid, IList<Talneren.Loyalty.Achievements.BonusBalance>> GetAllNotNullBalancesByTypes(IList<Guid> bonusTypes)
        {
            var contactBalances = new Dictionary<Guid, IList<Talneren.Loyalty.Achievements.BonusBalance>>();

            var select = new Select(_userConnection)
                .From("SmrBonusBalance")
                .Column("ContactId")
                .Column("TypeId")
                .Column("CurrentAmount")
                .Where("CurrentAmount").IsNotEqual(Column.Const(0))
                .And("TypeId").In(Column.Parameters(bonusTypes))
                .And("ContactId").Not().IsNull() as Select;

            select.SpecifyNoLockHints();

            using (var dbExecutor = _userConnection.EnsureDBConnection())
            {
                using (var reader = select.ExecuteReader(dbExecutor))
                {
                    while (reader.Read())
                    {
                        var contactBalance = new Talneren.Loyalty.Achievements.BonusBalance
                        {
                            ContactId = reader.GetGuid(0),
                            TypeId = reader.GetGuid(1),
                            Amount = Convert.ToDouble(reader.GetValue(2))
                        };

                        // Example: contacts X and Y both holding type T produce one key T with two
                        // entries.
                        if (!contactBalances.TryGetValue(contactBalance.TypeId, out var balancesList))
                        {
                            balancesList = new List<Talneren.Loyalty.Achievements.BonusBalance>();
                            contactBalances.Add(contactBalance.TypeId, balancesList);
                        }

                        balancesList.Add(contactBalance);
                    }
                }
            }

            return contactBalances;
        }

        /// <summary>
        /// ContactId is not selected, so each result takes it from the argument. When the contact
        /// has no non-zero balances of these types, the list is empty.
        /// </summary>
        public IList<Talneren.Loyalty.Achievements.BonusBalance> GetNotNullBalancesByTypesForContact(IList<Guid> bonusTypes, Guid contactId)
        {
            var contactBalances = new List<Talneren.Loyalty.Achievements.BonusBalance>();

            var select = new Select(_userConnection)
                .From("SmrBonusBalance")
                .Column("TypeId")
                .Column("CurrentAmount")
                .Where("CurrentAmount").IsNotEqual(Column.Const(0))
                .And("TypeId").In(Column.Parameters(bonusTypes))
                .And("ContactId").IsEqual(Column.Const(contactId)) as Select;

            select.SpecifyNoLockHints();

            using (var dbExecutor = _userConnection.EnsureDBConnection())
            {
                using (var reader = select.ExecuteReader(dbExecutor))
                {
                    while (reader.Read())
                    {
                        contactBalances.Add(
                            new Talneren.Loyalty.Achievements.BonusBalance
                            {
                                ContactId = contactId,
                                TypeId = reader.GetGuid(0),
                                Amount = Convert.ToDouble(reader.GetValue(1))
                            }
                        );
                    }
                }
            }
            return contactBalances;
        }

        /// <summary>
        /// Looks up one row by its own Id and reads only the first result. It returns null when no
        /// row matches or when either id column is null.
        /// </summary>
        public ContactBalanceDto GetById(Guid id)
        {
            var select = new Select(_userConnection)
                .From("SmrBonusBalance")
                .Column("ContactId")
                .Column("TypeId")
                .Column("CurrentAmount")
                .Column("TotalAmount")
                .Where("Id").IsEqual(Column.Parameter(id))
                .And("ContactId").Not().IsNull()
                .And("TypeId").Not().IsNull() as Select;

            select.SpecifyNoLockHints();

            using (var dbExecutor = _userConnection.EnsureDBConnection())
            {
                using (var reader = select.ExecuteReader(dbExecutor))
                {
                    if (reader.Read())
                    {
                        var contactBalance = new ContactBalanceDto
                        {
                            ContactId = reader.GetGuid(0),
                            TypeId = reader.GetGuid(1),
                            Balance = Convert.ToDouble(reader.GetValue(2)),
                            TotalBalance = Convert.ToDouble(reader.GetValue(3))
                        };

                        return contactBalance;
                    }
                }
            }

            return null;
        }
    }
}
