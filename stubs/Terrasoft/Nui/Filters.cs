// Stand-in for Creatio's Terrasoft.Nui.ServiceModel filters: the JSON a dynamic folder keeps in SearchData
// (filter groups, compare, is-null and in filters) turned into ESQ filters.
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json.Linq;
using Terrasoft.Common;
using Terrasoft.Core;
using Terrasoft.Core.Entities;
using Terrasoft.Nui.ServiceModel.DataContract;

namespace Terrasoft.Nui.ServiceModel.DataContract
{
    public enum FilterType
    {
        None = 0,
        CompareFilter = 1,
        IsNullFilter = 2,
        Between = 3,
        InFilter = 4,
        Exists = 5,
        FilterGroup = 6
    }

    public class Parameter
    {
        public object Value { get; set; }
    }

    public class BaseExpression
    {
        public string ColumnPath { get; set; }

        public Parameter Parameter { get; set; }
    }

    public class Filters
    {
        public FilterType FilterType { get; set; }

        public bool IsEnabled { get; set; } = true;

        public LogicalOperationStrict LogicalOperation { get; set; }

        public Dictionary<string, Filters> Items { get; set; }

        public FilterComparisonType ComparisonType { get; set; }

        public BaseExpression LeftExpression { get; set; }

        public BaseExpression RightExpression { get; set; }

        public List<BaseExpression> RightExpressions { get; set; }
    }
}

namespace Terrasoft.Nui.ServiceModel.Extensions
{
    public static class FiltersExtension
    {
        public static IEntitySchemaQueryFilterItem BuildEsqFilter(this Filters filters, string rootSchemaName, UserConnection userConnection)
        {
            var esq = new EntitySchemaQuery(userConnection.EntitySchemaManager, rootSchemaName);
            return Build(filters, esq);
        }

        private static IEntitySchemaQueryFilterItem Build(Filters filters, EntitySchemaQuery esq)
        {
            switch (filters.FilterType)
            {
                case FilterType.FilterGroup:
                    var group = new EntitySchemaQueryFilterCollection { LogicalOperation = filters.LogicalOperation };
                    foreach (var item in (filters.Items ?? new Dictionary<string, Filters>()).Values.Where(i => i.IsEnabled))
                    {
                        group.Add(Build(item, esq));
                    }
                    return group;
                case FilterType.CompareFilter:
                    return esq.CreateFilterWithParameters(filters.ComparisonType, filters.LeftExpression.ColumnPath, GetValue(filters.RightExpression));
                case FilterType.IsNullFilter:
                    return esq.CreateFilterWithParameters(filters.ComparisonType, filters.LeftExpression.ColumnPath);
                case FilterType.InFilter:
                    return esq.CreateFilterWithParameters(filters.ComparisonType, filters.LeftExpression.ColumnPath,
                        filters.RightExpressions.Select(GetValue).ToArray());
                // Between and Exists filters (and None) throw NotSupportedException in this stub,
                // while Creatio's own builder turns Between and Exists into range and sub-query
                // filters, so a folder's SearchData that holds them fails here.
                default:
                    throw new NotSupportedException($"Filter type {filters.FilterType}");
            }
        }

        // A lookup parameter is {"value": id, "displayValue": name}.
        private static object GetValue(BaseExpression expression)
        {
            var value = expression.Parameter.Value;
            return value is JObject lookup ? lookup["value"]?.ToObject<object>() : value;
        }
    }
}
