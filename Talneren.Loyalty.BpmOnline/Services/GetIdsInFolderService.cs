/*
 * Resolves which record IDs belong to a folder entity for a given schema such as Contact or
 * Product. GetIdsInFolder branches on FolderType. Static folders are read from the schema's
 * InFolder link table, and dynamic folders have their stored filter replayed as a query against
 * the schema. Any other type yields IdsInFolder.Empty.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;
using Talneren.Loyalty.BpmOnline.Handlers;
using Terrasoft.Common.Json;
using Terrasoft.Core.DB;
using Terrasoft.Core.Entities;
using Terrasoft.Nui.ServiceModel.DataContract;
using Terrasoft.Nui.ServiceModel.Extensions;

namespace Talneren.Loyalty.BpmOnline.Services
{
	public interface IGetIdsInFolderService
	{
		IdsInFolder GetIdsInFolder(Entity entity, string schemaName);
	}

	public class GetIdsInFolderService : IGetIdsInFolderService
	{
		public IdsInFolder GetIdsInFolder(Entity entity, string schemaName)
		{
			var folderTypeColumnName = entity.Schema.Columns.FindByName("FolderType").ColumnValueName;
			var folderType = entity.GetTypedColumnValue<Guid>(folderTypeColumnName);

			if (folderType == Constants.FolderType.Static)
			{
				return new IdsInFolder(false, GetIdsInStaticFolder(entity, schemaName));
			}

			if (folderType == Constants.FolderType.Dynamic)
			{
				return GetIdsInDynamicFolder(entity, schemaName);
			}

			return IdsInFolder.Empty;
		}

		private IdsInFolder GetIdsInDynamicFolder(Entity entity, string schemaName)
		{
			try
			{
				var searchDataColumnName = entity.Schema.Columns.FindByName("SearchData").ColumnValueName;
				var searchDataBytes = entity.GetBytesValue(searchDataColumnName);
				// SearchData holds the folder's filter as UTF-8 JSON. An empty payload means no
				// filter is stored, and the method returns Empty.
				var searchDataString = Encoding.UTF8.GetString(searchDataBytes, 0, searchDataBytes.Length);
				if (string.IsNullOrEmpty(searchDataString))
				{
					return IdsInFolder.Empty;
				}
				var esq = new EntitySchemaQuery(entity.UserConnection.EntitySchemaManager, schemaName)
                {
                    UseAdminRights = false
				};
				var filterQuery = Json.Deserialize<Filters>(searchDataString);
				var esqFilters = filterQuery.BuildEsqFilter(schemaName, entity.UserConnection);
				if (esqFilters is EntitySchemaQueryFilterCollection filterCollection)
				{
					// A root collection with no conditions matches every record, so AllIds is
					// returned instead of a list of IDs.
					if (filterCollection.Count == 0)
					{
						return IdsInFolder.AllIds;
					}

					// The root collection's AND/OR mode and its negation flag are copied along
					// with its items, so the query keeps the meaning of the folder's filter.
					esq.Filters.LogicalOperation = filterCollection.LogicalOperation;
					esq.Filters.IsNot = filterCollection.IsNot;
					foreach (IEntitySchemaQueryFilterItem filter in filterCollection)
					{
						esq.Filters.Add(filter);
					}
				}
				else
				{
					esq.Filters.Add(esqFilters);
				}

				// Only the Id column is selected, and each result entity yields one Guid.
				var idColumn = esq.AddColumn("Id").Name;
				var ids = esq.GetEntityCollection(entity.UserConnection)
					.Select(e => e.GetTypedColumnValue<Guid>(idColumn))
					.ToArray();
				return new IdsInFolder(false, ids);
			}
			catch (Exception)
			{
				throw;
			}
		}

		private Guid[] GetIdsInStaticFolder(Entity entity, string schemaName)
		{
			var entityId = entity.PrimaryColumnValue;
			// The HashSet removes duplicate links. With schemaName Product, the query reads
			// ProductId from ProductInFolder where FolderId equals this folder's primary key.
			var result = new HashSet<Guid>();
			var select = new Select(entity.UserConnection)
				.From($"{schemaName}InFolder")
				.Column($"{schemaName}Id")
				.Where("FolderId")
				.IsEqual(Column.Parameter(entityId));
			select.CanReadUncommitedData = true;
			using (var dbExecutor = entity.UserConnection.EnsureDBConnection())
			using (IDataReader reader = select.ExecuteReader(dbExecutor))
			{
				while (reader.Read())
				{
					result.Add(reader.GetGuid(0));
				}
			}

			return result.ToArray();
		}
	}
}
