// Stand-in for Creatio's Terrasoft.Common: the extensions and enums the BpmOnline package calls.
using System;
using System.Collections.Generic;
using System.Data;
using Newtonsoft.Json;

namespace Terrasoft.Common
{
    public enum LogicalOperationStrict
    {
        And = 0,
        Or = 1
    }

    public enum OrderDirectionStrict
    {
        Ascending = 1,
        Descending = 2
    }

    public class LocalizableString
    {
        public LocalizableString(string value)
        {
            Value = value;
        }

        public string Value { get; }
    }

    public static class GuidUtilities
    {
        public static bool IsEmpty(Guid value) => value == Guid.Empty;
    }

    public static class CollectionExtensions
    {
        public static void AddRange<T>(this ICollection<T> collection, IEnumerable<T> items)
        {
            foreach (var item in items)
            {
                collection.Add(item);
            }
        }
    }

    public static class DataReaderExtensions
    {
        public static T GetColumnValue<T>(this IDataReader reader, string columnName)
        {
            return Terrasoft.Core.DB.DBUtilities.GetColumnValue<T>(reader, columnName);
        }
    }
}

namespace Terrasoft.Common.Json
{
    public static class Json
    {
        public static T Deserialize<T>(string json) => JsonConvert.DeserializeObject<T>(json);
    }
}
