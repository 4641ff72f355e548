/*
 * Re-sends every contact folder of dynamic or static type through an injected update handler.
 * UpdateContactFolder loads all ContactFolder columns for those two types and calls OnUpdated on
 * each entity in turn. A failure on one folder is logged to the Loyalty logger, and the loop moves
 * on to the next folder.
 */
using System;
using Common.Logging;
using Talneren.Loyalty.BpmOnline.Handlers;
using Terrasoft.Common;
using Terrasoft.Core;
using Terrasoft.Core.Entities;

namespace Talneren.Loyalty.BpmOnline.Services.ContactFolder
{
	public interface IUpdateContactFolderService
	{
		void UpdateContactFolder();
	}

	public class UpdateContactFolderService : IUpdateContactFolderService
	{
		private readonly UserConnection _userConnection;
		private readonly ILog _logger;
		private readonly IOnUpdatedHandler _onUpdatedHandler;

		public UpdateContactFolderService(
			UserConnection userConnection,
			IOnUpdatedHandler onUpdatedHandler)
		{
			_userConnection = userConnection;
			_onUpdatedHandler = onUpdatedHandler;
			_logger = LogManager.GetLogger("Loyalty");
		}

		public void UpdateContactFolder()
		{
			var esq = new EntitySchemaQuery(_userConnection.EntitySchemaManager.FindInstanceByName("ContactFolder"))
			{
				UseAdminRights = false
			};

			// All columns are loaded because the update handlers read Id, Name, FolderType and,
			// for dynamic folders, SearchData from the entity.
			esq.AddAllSchemaColumns(true);

			var filterDynamic = esq.CreateFilterWithParameters(FilterComparisonType.Equal,
				"FolderType", Constants.FolderType.Dynamic);
			var filterStatic = esq.CreateFilterWithParameters(FilterComparisonType.Equal,
				"FolderType", Constants.FolderType.Static);

			// The two equality filters are combined with OR, so folders of either type are
			// returned.
			esq.Filters.LogicalOperation = LogicalOperationStrict.Or;
			esq.Filters.Add(filterDynamic);
			esq.Filters.Add(filterStatic);

			var entities = esq.GetEntityCollection(_userConnection);

			foreach (Entity entity in entities)
			{
				try
				{
					_onUpdatedHandler.OnUpdated(entity);
				}
				catch (Exception e)
				{
					_logger.Error("Update contact folder error", e);
				}
			}
		}
	}
}
