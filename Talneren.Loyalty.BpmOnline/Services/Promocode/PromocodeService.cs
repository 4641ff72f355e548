/*
 * Creates promocodes from regular-expression patterns with Xeger and saves one code per contact as
 * an SmrPromocode row. GenerateForContacts reads the pool's CodePattern and loads the pool's
 * existing codes into a set. For each contact it then draws up to ten random codes, reserves the
 * first unused one in that set and inserts it. Because the set is shared across contacts, codes
 * made in one run stay distinct. The run stops at the first contact that gets no unused code; rows
 * inserted before that stay saved.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Common.Logging;
using Fare;
using Terrasoft.Core;
using Terrasoft.Core.DB;
using Terrasoft.Core.Entities;

namespace Talneren.Loyalty.BpmOnline.Services.Promocode
{
    internal class GeneratePromocodeService : IGeneratePromocodeService
    {
        private readonly UserConnection _userConnection;
        /// <summary>
        /// One Random is shared by every Xeger built here.
        /// </summary>
        private readonly Random _random;
        private readonly ILog _logger;
        private readonly EntitySchema _promocodeSchema;
        /// <summary>
        /// This is the number of draws per contact before it counts as failed.
        /// </summary>
        private const ushort maxGenerateTryCount = 10;

        public GeneratePromocodeService(UserConnection userConnection)
        {
            _userConnection = userConnection;
            _random = new Random();
            _logger = LogManager.GetLogger("Loyalty");
            _promocodeSchema = _userConnection.EntitySchemaManager.FindInstanceByName("SmrPromocode");
        }

        public string Generate(string regularExpression) {
            var codeGenerator = new Xeger(regularExpression, _random);
            return codeGenerator.Generate();;
        }

        public bool GenerateForContacts(IList<Guid> contactIds, Guid poolId)
        {
            var codeGenerator = new Xeger(GetCodePattern(poolId), _random);
            // Codes added during the run also go into this set, so later contacts avoid them too.
            var existingCodes = new HashSet<string>(LoadPoolCodes(poolId));

            foreach (var contactId in contactIds)
            {
                if (GenerateForContact(contactId, poolId, codeGenerator, existingCodes) == false)
                {
                    // The count includes the failing contact: with 5 contacts and a failure at
                    // index 2, 5 - 2 = 3 are reported.
                    _logger.Warn($"Promocode generation failure\nPoolId: {poolId}\n{contactIds.Count - contactIds.IndexOf(contactId)} promocodes wasn't generated.");
                    return false;
                }
            }
            return true;
        }

        private bool GenerateForContact(Guid contactId, Guid poolId, Xeger codeGenerator, HashSet<string> existingCodes) {
            var uniqueCode = false;
            string generatedCode = null;

            ushort currentTryCount = 0;
            // The loop ends when an unused code is found or after maxGenerateTryCount draws,
            // whichever comes first.
            while(!uniqueCode && currentTryCount < maxGenerateTryCount) {
                generatedCode = codeGenerator.Generate();
                if (!existingCodes.Contains(generatedCode))
                {
                    // The code is reserved in the set before the insert.
                    existingCodes.Add(generatedCode);
                    uniqueCode = true;
                }
                ++currentTryCount;
            }

            if (uniqueCode)
            {
                InsertPromocode(generatedCode, contactId, poolId);
            }

            return uniqueCode;
        }

        private IList<string> LoadPoolCodes(Guid poolId)
        {
            var codes = new List<string>();
            var select = (Select)new Select(_userConnection)
                .From("SmrPromocode")
                .Column("Code")
                .Where("PoolId").IsEqual(Column.Parameter(poolId));
            // The read uses no-lock hints.
            select.SpecifyNoLockHints(true);
            using (DBExecutor dbExecutor = _userConnection.EnsureDBConnection())
            {
                using (IDataReader reader = select.ExecuteReader(dbExecutor))
                {
                    while (reader.Read())
                    {
                        codes.Add(reader.GetString(0));
                    }
                }
            }
            return codes;
        }

        private void InsertPromocode(string code, Guid contactId, Guid poolId)
        {
            var promocode = _promocodeSchema.CreateEntity(_userConnection);
            // The save is checked against the current user's rights rather than admin rights.
            promocode.UseAdminRights = false;
            promocode.SetDefColumnValues();
            // This replaces any default Id set by SetDefColumnValues with a new one.
            promocode.SetColumnValue("Id", Guid.NewGuid());
            promocode.SetColumnValue("Code", code);
            promocode.SetColumnValue("ContactId", contactId);
            promocode.SetColumnValue("PoolId", poolId);
            promocode.Save(false, true);
        }

        private string GetCodePattern(Guid poolId)
        {
            var select = (Select)new Select(_userConnection)
                .From("SmrPromocodePool")
                .Column("CodePattern")
                .Where("Id").IsEqual(Column.Parameter(poolId));
            select.SpecifyNoLockHints(true);
            return select.ExecuteScalar<string>();
        }

    }

    /// <summary>
    /// GenerateForContacts returns false as soon as one contact cannot get a unique code.
    /// </summary>
    public interface IGeneratePromocodeService
    {
        string Generate(string regularExpression);

        bool GenerateForContacts(IList<Guid> contactIds, Guid poolId);
    }
}
