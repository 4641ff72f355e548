/*
 * Builds SegmentFilter objects for folders of a given entity schema. Each filter describes a
 * segment's rows either as a Select over that schema's Id or as an "all rows" flag. Requested ids
 * are looked up in the injected cache first, only misses are read from the schema's folder table,
 * and every loaded filter is then cached. Static folders become a subquery over the in-folder link
 * table. Dynamic folders have their stored JSON filters turned into an entity schema query and
 * then into a Select. Other folder types are skipped.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;
using Common.Logging;
using Talneren.Loyalty.BpmOnline;
using Terrasoft.Common.Json;
using Terrasoft.Core;
using Terrasoft.Core.DB;
using Terrasoft.Core.Entities;
using Terrasoft.Nui.ServiceModel.DataContract;
using Terrasoft.Nui.ServiceModel.Extensions;
namespace Talneren.Loyalty.BpmOnline.Services.SegmentFilterStorage
{
    /// <summary>
    /// Хранилище с фильрами сегментов.
    /// </summary>
    public class SegmentFilterStorage : ISegmentFilterStorage
    {
        #region Constructors

        /// <summary>
        /// Создает экземпляр хранилища.
        /// </summary>
        /// <param name="userConnection">Подключение.</param>
        /// <param name="segmentCache">Кеш сегментов.</param>
        public SegmentFilterStorage(UserConnection userConnection, ISegmentCache segmentCache)
        {
            _userConnection = userConnection;
            _segmentCache = segmentCache;
            _logger = LogManager.GetLogger("Loyalty");
        }

        #endregion

        #region Fields: Private

        private readonly Terrasoft.Core.UserConnection _userConnection;
        private readonly ISegmentCache _segmentCache;
        private readonly ILog _logger;

        #endregion

        #region Methods: Public

        /// <summary>
        /// Загружает сегменты, фильтуя по идентификаторам.
        /// </summary>
        /// <param name="schema">Схема.</param>
        /// <param name="ids">Идентификаторы.</param>
        /// <returns>Сегменты.</returns>
        public IList<SegmentFilter> LoadSegmentFilters(string schema, IList<Guid> ids)
        {
            // Cached filters are added in the order of ids and filters read from the database are
            // appended after them, so the result order can differ from ids. Ids not found in the
            // folder table, or of an unknown type, are simply absent.
            var result = new List<SegmentFilter>(ids.Count); 
            var needLoadIds = new List<Guid>();
            foreach (var id in ids)
            {
                var segment = _segmentCache.GetById(id);
                if (segment == null)
                {
                    needLoadIds.Add(id);
                }
                else
                {
                    result.Add(segment);
                }
            }
            if (needLoadIds.Count > 0)
            {
                IList<SegmentFilter> loadedSegments = LoadSegmentFiltersFromDb(schema, needLoadIds);
                result.AddRange(loadedSegments);
            }
            return result;
        }


        /// <summary>
        /// Загружает сегменты с фильтрами из Db.
        /// </summary>
        /// <param name="schema">Схема.</param>
        /// <param name="ids">Идентификаторы.</param>
        /// <returns>Сегменты.</returns>
        public IList<SegmentFilter> LoadSegmentFiltersFromDb(string schema, IList<Guid> ids)
        {
            var result = new List<SegmentFilter>(ids.Count);           
            try
            {
                // The table name is the schema plus "Folder", e.g. "Contact" gives ContactFolder;
                // the ordinals below are 0 Id, 1 Name, 2 SearchData, 3 FolderTypeId.
                var select = (Select)new Select(_userConnection)
                    .From(schema + "Folder")
                    .Column("Id")
                    .Column("Name")
                    .Column("SearchData")
                    .Column("FolderTypeId")
                    .Where("Id").In(Column.Parameters(ids));
                
                select.SpecifyNoLockHints(true);

                using (DBExecutor dbExecutor = _userConnection.EnsureDBConnection())
                using (IDataReader dataReader = select.ExecuteReader(dbExecutor))
                {
                    // One buffer is reused for all rows. GetBytes copies at most 128000 bytes of
                    // SearchData from offset 0, so longer content is cut to its first 128000
                    // bytes, and Take(length) keeps only the bytes read for this row.
                    byte[] buffer = new byte[128 * 1000];
                    while (dataReader.Read())
                    {
                        var folderTypeId = dataReader.GetGuid(3);
                        var segmentType = GetTypeById(folderTypeId);
                        if (segmentType == SegmentType.Unknown)
                        {
                            continue;
                        }
                        var segmentId = dataReader.GetGuid(0);
                        bool isAll = false;
                        Select segmentContactSelect = null;
                        if (segmentType == SegmentType.Dynamic)
                        {
                            int length = (int) dataReader.GetBytes(2, 0, buffer, 0, 128000);
                            byte[] bytes = buffer.Take(length).ToArray();
                            SelectResult selectResult = GetSelectForDynamicFolder(schema, bytes);
                            // When IsAll is set, Select stays null; otherwise Select holds the
                            // built query.
                            isAll = selectResult.IsAll;
                            segmentContactSelect = selectResult.Select;
                        }
                        else if (segmentType == SegmentType.Static)
                        {
                            // Static folders never set IsAll, even with no members; the subquery
                            // then matches nothing.
                            segmentContactSelect = GetSelectForStaticFolder(schema, segmentId);
                        }
                        var filter = new SegmentFilter
                        {
                            Id = segmentId,
                            Schema = schema,
                            Name = dataReader.GetString(1),
                            IsAll = isAll,
                            Select = segmentContactSelect,
                            Type = segmentType
                        };
                        result.Add(filter);
                        // Each filter is cached as soon as it is built, so a later failure still
                        // leaves earlier rows cached and returned.
                        _segmentCache.Set(filter);
                    }
                }
            }
            catch (Exception e)
            {
                // The caller receives whatever filters were built before the failure, possibly
                // none.
                _logger.Error(e);
            }
            return result;
        }

        private SegmentType GetTypeById(Guid typeId)
        {
            // Folder types other than these two constants map to Unknown, which the loader skips.
            if (typeId == Constants.FolderType.Dynamic)
            {
                return SegmentType.Dynamic;
            }
            if (typeId == Constants.FolderType.Static)
            {
                return SegmentType.Static;
            }
            return SegmentType.Unknown;
        }

        private Select GetSelectForStaticFolder(string schema, Guid segmentId)
        {
            // For schema "Contact" this selects ContactId from ContactInFolder for the given
            // folder, and the outer query returns the Contact Id values in that set.
            Select inFolderSelect = (Select) new Select(_userConnection)
                .From(schema + "InFolder")
                .Column(schema + "Id")
                .Where("FolderId").IsEqual(Column.Const(segmentId));

            Select segmentContactSelect = (Select) new Select(_userConnection)
                .From(schema)
                .Column("Id").Where("Id").In(inFolderSelect);

            // Uncommitted reads are allowed, matching the no-lock reading used when loading the
            // folders.
            segmentContactSelect.CanReadUncommitedData = true;
            return segmentContactSelect;
        }

        private SelectResult GetSelectForDynamicFolder(string schema, byte[] data)
        {
            string filtersJson = Encoding.UTF8.GetString(data, 0, data.Length);
            // Если Json не задан, то в сегмент входят все контакты
            if (string.IsNullOrEmpty(filtersJson))
            {
                return new SelectResult { IsAll = true };
            }
            Filters filter = Json.Deserialize<Filters>(filtersJson);
            var esq = new EntitySchemaQuery(_userConnection.EntitySchemaManager, schema);
            // With admin rights off, the built query is subject to the access rights of the
            // connection's user; only the Id column is selected.
            esq.UseAdminRights = false;
            esq.IgnoreDisplayValues = true;
            esq.CanReadUncommitedData = true;
            esq.UseLocalization = false;
            esq.QueryOptimize = true;
            esq.AddColumn("Id");
            IEntitySchemaQueryFilterItem esqFilter = filter.BuildEsqFilter(schema, _userConnection);
            var esqCollection = esqFilter as EntitySchemaQueryFilterCollection;
            if (esqCollection != null)
            {
                // Если в сегменте не заданы условия, то туда входят все контакты
                if (esqCollection.Count == 0)
                {
                    return new SelectResult {IsAll = true};
                }
                // A top-level collection is unpacked onto the query's own root group by copying
                // its logical operation, negation and each child, so the root behaves like the
                // stored group instead of nesting it.
                esq.Filters.LogicalOperation = esqCollection.LogicalOperation;
                esq.Filters.IsNot = esqCollection.IsNot;
                foreach (IEntitySchemaQueryFilterItem childFilter in esqCollection)
                {
                    esq.Filters.Add(childFilter);
                }
            }
            else
            {
                esq.Filters.Add(esqFilter);
            }
            // Turning the query into a Select lets callers use it like the static-folder subquery,
            // with uncommitted reads allowed as well.
            Select segmentContactSelect = esq.GetSelectQuery(_userConnection);            
            segmentContactSelect.CanReadUncommitedData = true;
            
            return new SelectResult {Select = segmentContactSelect};
        }

        /// <summary>
        /// Holds either IsAll true with no Select, or a Select with IsAll false.
        /// </summary>
        private class SelectResult
        {
            public Select Select { get; set; }

            public bool IsAll { get; set; }
        }
        #endregion
    }
}
