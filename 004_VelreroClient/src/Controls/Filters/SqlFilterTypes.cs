/*
 * Holds the SQL filter data: a column's display label, SQL name and value type; a built WHERE
 * fragment with its parameters; and a default rule with a comparison and up to two values.
 */
using System;
using System.Collections.Generic;
using System.Data.Common;

namespace Velrero.Client.Controls.Filters
{
    public sealed class SqlFilterColumn
    {
        public SqlFilterColumn(string label, string sqlName, Type valueType)
        {
            Label = string.IsNullOrWhiteSpace(label) ? sqlName : label;
            SqlName = sqlName;
            // Nullable types are unwrapped, so an int? column stores int.
            ValueType = Nullable.GetUnderlyingType(valueType) ?? valueType;
        }

        public string Label { get; }

        public string SqlName { get; }

        public Type ValueType { get; }
    }

    public sealed record SqlFilterResult(string WhereSql, IReadOnlyDictionary<string, object> Parameters)
    {
        /// <summary>
        /// A whitespace-only WHERE fragment counts as no filter, even when parameters are present.
        /// </summary>
        public bool HasFilter => !string.IsNullOrWhiteSpace(WhereSql);
    }

    public sealed record SqlFilterDefaultRule(
        string SqlName,
        SqlFilterComparison Comparison,
        object? Value = null,
        object? ValueTo = null);
}
