/*
 * Contract for turning custom-field values into strings, with the result still typed as object
 * values.
 */
using System.Collections.Generic;

namespace Talneren.Loyalty.Processing.Application.Services.CustomFields
{
    public interface IConvertCustomFieldsService
    {
        Dictionary<string, object> ToStringValue(IDictionary<string, object> customFields);
    }
}
