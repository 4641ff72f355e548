/*
 * Declares one callback that receives a refund entity and its string-keyed custom field values on
 * creation.
 */
using System.Collections.Generic;
using Terrasoft.Core.Entities;

namespace Talneren.Loyalty.BpmOnline.Services.CustomFieldService
{
    public interface IRefundCustomFieldHandler
    {
        void OnCreated(Entity refund, Dictionary<string, object> customFields);
    }
}
