/*
 * Declares two callbacks that receive a purchase entity with its string-keyed custom field values,
 * one for creation and one for update.
 */
using System.Collections.Generic;
using Terrasoft.Core.Entities;

namespace Talneren.Loyalty.BpmOnline.Services.CustomFieldService
{
    public interface IPurchaseCustomFieldHandler
    {
        void OnCreated(Entity purchase, Dictionary<string, object> customFields);
        void OnUpdated(Entity purchase, Dictionary<string, object> customFields);
    }
}
