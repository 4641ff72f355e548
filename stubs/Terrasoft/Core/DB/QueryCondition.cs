// Stand-in for Creatio's Terrasoft.Core.DB.QueryCondition: a condition method returns the query it belongs to.
using System.Collections.Generic;
using System.Linq;
using Terrasoft.Common;

namespace Terrasoft.Core.DB
{
    public class QueryCondition
    {
        internal LogicalOperationStrict LogicalOperation;
        internal bool IsNot;
        internal QueryColumnExpression LeftExpression;
        internal string Comparison;
        internal List<QueryColumnExpression> RightExpressions = new List<QueryColumnExpression>();
        internal Select RightSelect;
        internal List<QueryCondition> Items;

        internal bool IsBlock => Items != null;

        internal bool IsEmpty => IsBlock ? Items.All(i => i.IsEmpty) : Comparison == null;

        public QueryCondition Clone()
        {
            var clone = (QueryCondition)MemberwiseClone();
            clone.RightExpressions = new List<QueryColumnExpression>(RightExpressions);
            clone.Items = Items?.Select(i => i.Clone()).ToList();
            return clone;
        }

        /// <summary>Puts the current items into one nested block, so they stay together when more are added.</summary>
        public void WrapBlock()
        {
            var inner = new QueryCondition { Items = Items ?? new List<QueryCondition>() };
            Items = new List<QueryCondition> { inner };
        }

        public void Clear()
        {
            Items?.Clear();
        }

        internal void Render(SqlBuilder builder)
        {
            if (IsNot) builder.Append("NOT ");
            builder.Append("(");
            if (IsBlock)
            {
                var first = true;
                foreach (var item in Items.Where(i => !i.IsEmpty))
                {
                    if (!first) builder.Append(item.LogicalOperation == LogicalOperationStrict.Or ? " OR " : " AND ");
                    item.Render(builder);
                    first = false;
                }
            }
            else
            {
                RenderComparison(builder);
            }
            builder.Append(")");
        }

        private void RenderComparison(SqlBuilder builder)
        {
            if (Comparison == "IN" && RightSelect == null && RightExpressions.Count == 0)
            {
                builder.Append("1 = 0");
                return;
            }
            LeftExpression.Render(builder);
            builder.Append(" ").Append(Comparison);
            switch (Comparison)
            {
                case "IS NULL":
                    return;
                case "IN":
                    builder.Append(" (");
                    if (RightSelect != null)
                    {
                        RightSelect.Render(builder);
                    }
                    else
                    {
                        for (var i = 0; i < RightExpressions.Count; i++)
                        {
                            if (i > 0) builder.Append(", ");
                            RightExpressions[i].Render(builder);
                        }
                    }
                    builder.Append(")");
                    return;
                case "BETWEEN":
                    builder.Append(" ");
                    RightExpressions[0].Render(builder);
                    builder.Append(" AND ");
                    RightExpressions[1].Render(builder);
                    return;
                default:
                    builder.Append(" ");
                    RightExpressions[0].Render(builder);
                    return;
            }
        }
    }

    public class QueryCondition<TQuery> : QueryCondition where TQuery : Query<TQuery>
    {
        internal TQuery Query;

        public QueryCondition<TQuery> Not()
        {
            IsNot = !IsNot;
            return this;
        }

        public TQuery IsEqual(QueryColumnExpression expression) => Compare("=", expression);

        public TQuery IsEqual(string sourceAlias, string columnName) => Compare("=", QueryColumnExpression.Source(sourceAlias, columnName));

        public TQuery IsNotEqual(QueryColumnExpression expression) => Compare("<>", expression);

        public TQuery IsGreater(QueryColumnExpression expression) => Compare(">", expression);

        public TQuery IsGreaterOrEqual(QueryColumnExpression expression) => Compare(">=", expression);

        public TQuery IsLess(QueryColumnExpression expression) => Compare("<", expression);

        public TQuery IsLessOrEqual(QueryColumnExpression expression) => Compare("<=", expression);

        public TQuery IsNull()
        {
            Comparison = "IS NULL";
            return Query;
        }

        public TQuery In(IEnumerable<QueryColumnExpression> expressions)
        {
            Comparison = "IN";
            RightExpressions.AddRange(expressions);
            return Query;
        }

        public TQuery In(Select select)
        {
            Comparison = "IN";
            RightSelect = select;
            return Query;
        }

        public QueryCondition<TQuery> IsBetween(QueryColumnExpression from)
        {
            Comparison = "BETWEEN";
            RightExpressions.Add(from);
            return this;
        }

        /// <summary>The upper bound of IsBetween.</summary>
        public TQuery And(QueryColumnExpression to)
        {
            RightExpressions.Add(to);
            return Query;
        }

        /// <summary>Turns this condition into a block that takes the following conditions until CloseBlock.</summary>
        public QueryCondition<TQuery> OpenBlock(string columnName)
        {
            Items = new List<QueryCondition>();
            Query.OpenBlocks.Push(this);
            return Query.AddCondition(LogicalOperationStrict.And, QueryColumnExpression.Source(null, columnName));
        }

        private TQuery Compare(string comparison, QueryColumnExpression expression)
        {
            Comparison = comparison;
            RightExpressions.Add(expression);
            return Query;
        }
    }
}
