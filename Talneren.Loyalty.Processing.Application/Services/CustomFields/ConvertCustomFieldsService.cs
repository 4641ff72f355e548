/*
 * Copies a custom-field map into a new dictionary, replacing each non-null value with its
 * ToString() text and keeping null values as null, with the same keys.
 */
using System.Collections.Generic;

namespace Talneren.Loyalty.Processing.Application.Services.CustomFields
{
    public class ConvertCustomFieldsService : IConvertCustomFieldsService
    {
        public Dictionary<string, object> ToStringValue(IDictionary<string, object> customFields)
        {
            var ret = new Dictionary<string, object>();
            // A null map gives back an empty dictionary, not null.
            if (customFields != null)
            {
                foreach (var cf in customFields)
                {
                    if (cf.Value != null)
                        ret[cf.Key] = cf.Value.ToString();
                    else
                        ret[cf.Key] = null;
                }
            }

            return ret;
        }
    }
}
