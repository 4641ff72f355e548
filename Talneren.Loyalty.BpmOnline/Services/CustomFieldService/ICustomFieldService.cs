/*
 * Declares the contract for reading and writing custom field values on platform entities as
 * string-keyed dictionaries, listing a schema's columns as ColumnNameDto items, and reacting to
 * purchase creation, purchase update and refund creation with those values.
 */
using System.Collections.Generic;
using Terrasoft.Core.Entities;

namespace Talneren.Loyalty.BpmOnline.Services.CustomFieldService
{
    public interface ICustomFieldService
    {
        IList<ColumnNameDto> GetColumns(string schemaName);
        Dictionary<string, object> GetCustomFields(Entity entity);
        void FillCustomFields(Entity entity, Dictionary<string, object> customFields);
        void HandleOnPurchaseCreated(Entity purchase, Dictionary<string, object> customFields);
        void HandleOnPurchaseUpdated(Entity purchase, Dictionary<string, object> customFields);
        void HandleOnRefundCreated(Entity refund, Dictionary<string, object> customFields);
    }
}
