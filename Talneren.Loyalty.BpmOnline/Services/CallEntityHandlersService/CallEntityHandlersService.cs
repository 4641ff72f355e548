/*
 * Runs the platform's entity save pipeline by hand for an entity whose change type is Inserted or
 * Updated. The constructor looks up non-public Entity instance methods by name once. CallHandlers
 * then invokes them in save order around a direct database write and the rights handling, and
 * builds the OnSaved arguments from the copied modified columns. InsertEntity and UpdateEntity are
 * public too, so callers can write rows through the same history-column step, with their own
 * executor if they have one.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using Common.Logging;
using Talneren.Tools;
using Terrasoft.Core.Entities;

namespace Talneren.Loyalty.BpmOnline.Services.CallEntityHandlersService
{
	public class CallEntityHandlersService : ICallEntityHandlersService
	{
		private readonly ILog _logger;
		
		private readonly Type _entityType;
		
		private readonly MethodInfo _initEventDispatcher;
		private readonly MethodInfo _onSaving;
		private readonly MethodInfo _onInserting;
		private readonly MethodInfo _onInserted;
		private readonly MethodInfo _onSaved;
		private readonly MethodInfo _onUpdating;
		private readonly MethodInfo _onUpdated;
		private readonly MethodInfo _insertDefRights;
		private readonly MethodInfo _getCopiedModifiedColumnValues;
		private readonly MethodInfo _synchronizeOwnerRecordRightsQuery;
		private readonly MethodInfo _setHistoryColumnValuesOnInserting;
		private readonly MethodInfo _setHistoryColumnValuesOnUpdating;		
		
		public CallEntityHandlersService() {
			_logger = LogManager.GetLogger("Loyalty");
			
			_entityType = typeof(Entity);
			_initEventDispatcher = GetMethod("InitEventDispatcher");
			_onSaving = GetMethod("OnSaving");
			_onInserting = GetMethod("OnInserting");
			_onInserted = GetMethod("OnInserted");
			_onSaved = GetMethod("OnSaved");
			_onUpdating = GetMethod("OnUpdating");
			_onUpdated = GetMethod("OnUpdated");
			_insertDefRights = GetMethod("InsertDefRights");
			_getCopiedModifiedColumnValues = GetMethod("GetCopiedModifiedColumnValues");
			_synchronizeOwnerRecordRightsQuery = GetMethod("SynchronizeOwnerRecordRightsQuery");
			_setHistoryColumnValuesOnInserting = GetMethod("SetHistoryColumnValuesOnInserting");
			_setHistoryColumnValuesOnUpdating = GetMethod("SetHistoryColumnValuesOnUpdating");
		}
		
		/// <summary>
		/// Entities are handled one at a time, in list order.
		/// </summary>
		public void CallHandlers(IList<Entity> entities) {
			foreach (var entity in entities) {
				CallHandlers(entity);
			}
		}
		
		/// <summary>
		/// Вызов обработчиков изменения сущности
		/// </summary>
		/// <param name="entity">Сущность</param>
		public void CallHandlers(Entity entity) {
			// Entities with any other change type pass through with no handlers run.
			if (entity == null) return;
			switch (entity.ChangeType) {
				case EntityChangeType.Inserted:
					CallInsertHandlers(entity);
					break;
				case EntityChangeType.Updated:
					CallUpdateHandlers(entity);
					break;
			}
		}
		
		/// <summary>
		/// Вызов обработчиков создания записи сущности
		/// </summary>
		/// <param name="entity">Сущность</param>
		private void CallInsertHandlers(Entity entity) {
			try {
				// The state is reset first, so UpdateEntity below writes only if OnSaving or
				// OnInserting changed it again. This path never inserts the row; InsertEntity does
				// that separately.
				entity.StoringState = Terrasoft.Core.Configuration.StoringObjectState.NotChanged;
				InvokeMethod(_initEventDispatcher, new object[0], entity);
				InvokeMethod(_onSaving, new object[] {new EntityBeforeEventArgs()}, entity);
				InvokeMethod(_onInserting, new object[] {new EntityBeforeEventArgs()}, entity);	
				UpdateEntity(entity);
				InsertRights(entity);
				InvokeMethod(_onInserted, new object[] {new EntityAfterEventArgs()}, entity);
				InvokeMethod(_onSaved, new [] {GetAfterEventArgsForOnSaved(entity)}, entity);
			}
			catch (Exception e) {
				_logger.Error(e.ToString());
			}
		}
		
		/// <summary>
		/// Вызов обработчиков обновления записи сущности
		/// </summary>
		/// <param name="entity">Сущность</param>
		private void CallUpdateHandlers(Entity entity) {
			try {
				entity.StoringState = Terrasoft.Core.Configuration.StoringObjectState.NotChanged;
				InvokeMethod(_initEventDispatcher, new object[0], entity);
				InvokeMethod(_onSaving, new object[] {new EntityBeforeEventArgs()}, entity);
				InvokeMethod(_onUpdating, new object[] {new EntityBeforeEventArgs()}, entity);
				UpdateEntity(entity);
				UpdateRights(entity);
				InvokeMethod(_onUpdated, new object[] {new EntityAfterEventArgs()}, entity);
				InvokeMethod(_onSaved, new [] {GetAfterEventArgsForOnSaved(entity)}, entity);
			}
			catch (Exception e) {
				_logger.Error(e.ToString());
			}
		}

		private MethodInfo GetMethod(string methodName) {
			return _entityType.GetMethod(methodName, BindingFlags.NonPublic | BindingFlags.Instance);
		}

		private object InvokeMethod(MethodInfo method, object[] args, Entity entity) {
			// A method that was not found at construction is null here, so its step is skipped
			// silently and null is returned.
			return method?.Invoke(entity, args);
		}

		private void InsertRights(Entity entity) {
			// Default rights are written only for schemas that are neither Detail nor Junction.
			if (entity.UseDefRights && entity.Schema.Kind != EntitySchemaKind.Detail &&
				entity.Schema.Kind != EntitySchemaKind.Junction) {
				
				InvokeMethod(_insertDefRights, new object[] { entity.PrimaryColumnValue }, entity);
				entity.UpdateRecordRightsPosition(entity.PrimaryColumnValue);
			}
		}

		private void UpdateRights(Entity entity) {
			if (entity.UseDefRights) {
				InvokeMethod(_synchronizeOwnerRecordRightsQuery, new object[] {false}, entity);
			}
		}

		public void InsertEntity(Entity entity, Terrasoft.Core.DB.DBExecutor dbExecutor = null) {
			// InsertEntity makes no state check: each call sets the history columns and issues an
			// insert.
			InvokeMethod(_setHistoryColumnValuesOnInserting, new object[0], entity);
			var insert = entity.CreateInsert(false);
			if (dbExecutor == null) {
				insert.Execute();
			} else {
				insert.Execute(dbExecutor);
			}
		}

		public void UpdateEntity(Entity entity, Terrasoft.Core.DB.DBExecutor dbExecutor = null) {
			// An unchanged entity produces no update statement.
			if (entity.StoringState != Terrasoft.Core.Configuration.StoringObjectState.NotChanged) {
				InvokeMethod(_setHistoryColumnValuesOnUpdating, new object[0], entity);
				var update = entity.CreateUpdate(false);
				if (dbExecutor == null) {
					update.Execute();
				} else {
					update.Execute(dbExecutor);
				}
			}
		}

		private EntityAfterEventArgs GetAfterEventArgsForOnSaved(Entity entity) {
			// The copy is taken before ResetOldColumnValues and the state reset, so OnSaved gets
			// the changes as they stood after the write.
			var columns = (EntityColumnValueCollection)InvokeMethod(_getCopiedModifiedColumnValues, new object[0], entity);
			entity.ResetOldColumnValues();
			entity.StoringState = Terrasoft.Core.Configuration.StoringObjectState.NotChanged;
			return new EntityAfterEventArgs {
				PrimaryColumnValue = entity.PrimaryColumnValue,
				ModifiedColumnValues = columns
			};
  		}

	}
}
