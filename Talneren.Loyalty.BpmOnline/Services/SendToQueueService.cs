/*
 * Re-publishes recently modified records of a fixed list of entity schemas to an
 * IOnUpdatedHandler. Send walks the schemas in list order and reads each one in pages of
 * packageWeight rows, filtered by ModifiedOn. For schemas with listed dependencies it also loads
 * the records their lookup columns point to, recursing through the dependencies of those records.
 * A run-wide id set stops a referenced record from being loaded again once its id has been seen.
 * Every entity of a page, loaded or referenced, is passed to OnUpdated, and any exception ends the
 * run and is only logged.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Common.Logging;
using Talneren.Loyalty.BpmOnline.Handlers;
using Talneren.Loyalty.IntegrationEvents.Contact;
using Terrasoft.Common;
using Terrasoft.Core;
using Terrasoft.Core.DB;
using Terrasoft.Core.Entities;

namespace Talneren.Loyalty.BpmOnline.Services
{
    public class SendToQueueService
    {
        private readonly UserConnection _userConnection;
        private readonly IOnUpdatedHandler _updatedHandler;
        private readonly ILog _logger;

        /// <summary>
        /// Processing follows this list's order. Schema names must be unique because Send turns the
        /// list into a dictionary keyed by SchemaName. Dependencies hold lookup column names on
        /// that schema, not schema names; the referenced schema is resolved from each column at run
        /// time.
        /// </summary>
        private readonly List<SchemaWithDependencies> _schemasWithDependencies = new List<SchemaWithDependencies>
        {
            new SchemaWithDependencies
            {
                SchemaName = "SmrBlackListItem"
            },
            new SchemaWithDependencies
            {
                SchemaName = "SmrBrand"
            },
            new SchemaWithDependencies
            {
                SchemaName = "SmrBonusType"
            },
            new SchemaWithDependencies
            {
                SchemaName = "BulkEmailType"
            },
            new SchemaWithDependencies
            {
                SchemaName = "SmrUnsubscribeReason"
            },
            new SchemaWithDependencies
            {
                SchemaName = "SiteEventType"
            },
            new SchemaWithDependencies
            {
                SchemaName = "Product"
            },
            new SchemaWithDependencies
            {
                SchemaName = "SmrShop"
            },
            new SchemaWithDependencies
            {
                SchemaName = "SmrCashdesk"
            },
            new SchemaWithDependencies
            {
                SchemaName = "SmrPromocodePool"
            },
            new SchemaWithDependencies
            {
                SchemaName = "Contact",
                Dependencies = new List<string> {"Brand"}
            },
            new SchemaWithDependencies
            {
                SchemaName = "SmrCard",
                Dependencies = new List<string> {"Contact"}
            },
            new SchemaWithDependencies
            {
                SchemaName = "BulkEmailSubscription",
                Dependencies = new List<string> {"Contact"}
            },
            new SchemaWithDependencies
            {
                SchemaName = "SmrSubscription",
                Dependencies = new List<string> {"SmrContact"}
            },
            new SchemaWithDependencies
            {
                SchemaName = "SmrPromocode",
                Dependencies = new List<string> {"Contact", "Pool"}
            },
            new SchemaWithDependencies
            {
                SchemaName = "SmrPromoter",
                Dependencies = new List<string> {"SmrShop"}
            },
        };

        public SendToQueueService(UserConnection userConnection, IOnUpdatedHandler updatedHandler)
        {
            _userConnection = userConnection;
            _updatedHandler = updatedHandler;
            _logger = LogManager.GetLogger("Loyalty");
        }

        /// <summary>
        /// selectPackageWeight is the page size. Every exception, including a DivideByZeroException
        /// when the page size is 0, is logged and swallowed. Schemas handled before the failure
        /// stay sent and the rest are skipped.
        /// </summary>
        public void SendToQueue(DateTime modifiedOn, int selectPackageWeight = 10000)
        {
            try
            {
                Send(modifiedOn, selectPackageWeight);
            }
            catch (Exception e)
            {
                _logger.Error(e);
            }
        }

        private void Send(DateTime modifiedOn, int packageWeight)
        {
            // Ids seen in this run, shared across all schemas and recursion levels, so a
            // referenced record is loaded at most once as a dependency.
            var ids = new HashSet<Guid>();
            // Lets LoadDependencies find the dependency list of a referenced schema; ToDictionary
            // throws on a duplicate SchemaName.
            var dictionary = _schemasWithDependencies.ToDictionary(x => x.SchemaName);
            foreach (var schemaWithDependences in _schemasWithDependencies)
            {
                var schemaName = schemaWithDependences.SchemaName;
                // The count covers the whole table, not only rows modified since modifiedOn, so it
                // is an upper bound for the filtered paging below. A failed count returns 0 and
                // the schema is skipped.
                var rowCount = GetRowCount(schemaName);
                if (rowCount == 0)
                {
                    continue;
                }

                var esq = GetEsq(schemaName, modifiedOn);
                // The page count comes from the unfiltered count. For example, 25000 rows with
                // weight 10000 gives 25000 / 10000 + 1 = 3 pages, at offsets 0, 10000 and 20000;
                // pages past the filtered rows return no entities.
                var iterationCount = rowCount / packageWeight + 1;
                for (var i = 0; i < iterationCount; i++)
                {
                    var skip = packageWeight * i;
                    var entities = LoadEntities(esq, packageWeight, skip);
                    if (entities == null)
                    {
                        continue;
                    }

                    ids.AddRange(entities.Select(x => x.PrimaryColumnValue));
                    var dependencies = schemaWithDependences.Dependencies;
                    if (dependencies != null)
                    {
                        // Iterates over a snapshot, so entities that LoadDependencies appends to
                        // the same collection are not themselves visited by this loop.
                        foreach (var entity in entities.ToList())
                        {
                            LoadDependencies(dependencies, entity, entities, ids, dictionary);
                        }
                    }

                    // Page entities are sent first, then the appended referenced entities, with
                    // the deepest record of each chain ahead of the entity that referenced it.
                    foreach (var entity in entities)
                    {
                        _updatedHandler.OnUpdated(entity);
                    }
                }
            }
        }

        /// <summary>
        /// Counts all rows by Id through a plain Select; any failure yields 0, so Send skips the
        /// schema.
        /// </summary>
        private int GetRowCount(string schemaName)
        {
            try
            {
                return new Select(_userConnection)
                    .From(schemaName)
                    .Column(Func.Count("Id"))
                    .ExecuteScalar<int>();
            }
            catch
            {
                return 0;
            }
        }

        /// <summary>
        /// For each dependency column of entity, reads the referenced id, loads the full record and
        /// appends it to allEntities. If the record's schema is in the list with dependencies of
        /// its own, it recurses into those first. Example: an SmrPromocode row with Contact and
        /// Pool values loads the contact and the pool. If the Contact column references the Contact
        /// schema, which is listed with Brand, the brand is appended before the contact.
        /// </summary>
        private void LoadDependencies(List<string> dependencies, Entity entity, EntityCollection allEntities, HashSet<Guid> ids, Dictionary<string, SchemaWithDependencies> schemasDictionary)
        {
            foreach (var dependency in dependencies)
            {
                var column = entity.Schema.Columns.FindByName(dependency);
                // The schema to load comes from the lookup column's reference schema, and that
                // name is also the dictionary key searched below.
                var schemaName = column.ReferenceSchema.Name;
                var id = entity.GetTypedColumnValue<Guid>(column.ColumnValueName);
                // Empty lookups are skipped, as are ids seen earlier in the run, including page
                // entities of any schema.
                if (id == Guid.Empty || ids.Contains(id))
                {
                    continue;
                }

                // The id is marked before loading, so a record that cannot be loaded is not tried
                // again and reference cycles end here.
                ids.Add(id);
                var dependencyEntity = LoadEntity(schemaName, id);
                if (dependencyEntity == null)
                {
                    continue;
                }

                if (schemasDictionary.TryGetValue(schemaName, out var schemaWithDependencies) &&
                    schemaWithDependencies.Dependencies != null)
                {
                    LoadDependencies(schemaWithDependencies.Dependencies, dependencyEntity, allEntities, ids, schemasDictionary);
                }

                allEntities.Add(dependencyEntity);
            }
        }

        private EntityCollection LoadEntities(EntitySchemaQuery esq, int top, int skip)
        {
            // The same query object serves every page of a schema, so its built select is reset
            // before the new offset and page size are applied.
            esq.ResetSelectQuery();
            var esqQueryOptions = new EntitySchemaQueryOptions
            {
                RowsOffset = skip,
                PageableRowCount = top,
                PageableConditionValues = new Dictionary<string, object>()
            };
            return esq.GetEntityCollection(_userConnection, esqQueryOptions);
        }

        /// <summary>
        /// Builds a query over all columns of the schema, limited to rows whose ModifiedOn is at or
        /// after modifiedOn; returns null when no schema of that name exists.
        /// </summary>
        private EntitySchemaQuery GetEsq(string schemaName, DateTime modifiedOn)
        {
            var schema = _userConnection.EntitySchemaManager.FindInstanceByName(schemaName);
            if (schema == null)
            {
                return null;
            }

            var esq = new EntitySchemaQuery(schema)
            {
                UseAdminRights = false,
                UseOffsetFetchPaging = true
            };
            esq.AddAllSchemaColumns();
            esq.Filters.Add(esq.CreateFilterWithParameters(FilterComparisonType.GreaterOrEqual, "ModifiedOn", modifiedOn));
            return esq;
        }

        /// <summary>
        /// Loads one full record by primary key; returns null when the schema name is unknown.
        /// </summary>
        private Entity LoadEntity(string schemaName, Guid id)
        {
            var schema = _userConnection.EntitySchemaManager.FindInstanceByName(schemaName);
            if (schema == null)
            {
                return null;
            }

            var esq = new EntitySchemaQuery(schema)
            {
                UseAdminRights = false
            };
            esq.AddAllSchemaColumns();
            return esq.GetEntity(_userConnection, id);
        }
    }

    /// <summary>
    /// One entry of the processing list: an entity schema name plus optional lookup column names
    /// whose referenced records are sent with it. A null Dependencies means none.
    /// </summary>
    public class SchemaWithDependencies
    {
        public string SchemaName { get; set; }

        public List<string> Dependencies { get; set; }
    }
}
