/*
 * Turns a grid request into a QueryExtender for entity type T. The request holds filter nodes,
 * quick-filter nodes, sort nodes and paging numbers. GetExtender joins filter nodes with AND and
 * places quick-filter nodes in one OR group after them. It turns sort nodes into a comma-separated
 * ORDER BY list. A key that matches a mapped property of T goes through
 * QueryBuilder.FilterConstruct. Any other key is checked by ColumnKey and written as column,
 * operator and quoted literal.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Text;
using System.Data.SqlClient;
using Binarytree.Data.Configuration;
using Binarytree.Data.Mapping;
using Binarytree.Data.Enums;

namespace Binarytree.Data.Extenders {
    /// <summary>
    /// 集合条件
    /// </summary>
    public class PagingExtender {
        /// <summary>
        /// 关键词查询所得的高级查询条件
        /// </summary>
        public List<FilterNode> quickFilter { get; set; }

        /// <summary>
        /// 高级查询条件
        /// </summary>
        public List<FilterNode> filter { get; set; }

        /// <summary>
        /// 高级排序条件
        /// </summary>
        public List<SortNode> sort { get; set; }

        public int totalRows { get; set; }

        public int totalPages { get; set; }

        public int pageIndex { get; set; }

        public int pageSize { get; set; }

        public QueryExtender GetExtender<T>(dbType dbType) {
            QueryExtender QueryExtender = new QueryExtender();
            string Where = "";

            StringBuilder whereBuilder = new StringBuilder("");
            StringBuilder sortBuilder = new StringBuilder();
            string orderby = "";

            QueryExtender.totalRows = totalRows;
            QueryExtender.totalPages = totalPages;
            QueryExtender.pageIndex = pageIndex;
            QueryExtender.pageSize = pageSize;

            // Paging and row counting switch on only when both numbers are positive. The default
            // pageIndex is 0, so a fresh instance is unpaged.
            if (pageSize > 0 && pageIndex > 0) {
                QueryExtender.Paging = true;
                QueryExtender.RowCount = true;
            }

            IDataMap DataMap;
            IDataProperty Parameter;
            // The builder for dbType supplies T's map and the operator lookups, and it is disposed
            // when the block ends.
            using (QueryBuilder QueryBuilder = new QueryBuilder(dbType)) {
                DataMap = QueryBuilder.GetMapper<T>();

                foreach (FilterNode Node in filter) {
                    // The key is matched case-insensitively against the property names, and the
                    // first match wins.
                    Parameter = DataMap.Properties.FirstOrDefault(x => x.Name.ToLower() == Node.key.ToLower());
                    // Without a match, the key must pass ColumnKey. The value is put in single
                    // quotes with its quotes doubled, and a null value becomes ''.
                    if (Parameter != null) {
                        // The operator for the mark is written into the property's FilterCase flag
                        // just before FilterConstruct receives that property.
                        Parameter.CommandFlags["FilterCase"] = QueryBuilder.GetOperator(Node.mark);
                        whereBuilder.Append(QueryBuilder.FilterConstruct(Parameter, Node.value)).Append(" AND ");
                    }
                    else
                        whereBuilder.Append(ColumnKey(Node.key)).Append(" ").Append(QueryBuilder.GetOperatorString(Node.mark)).Append(" '").Append((Node.value ?? "").Replace("'", "''")).Append("' AND ");
                }

                // With two or more quick filters, this parenthesis keeps the OR group apart from
                // the ANDed filters. The extra ")" added at the end closes it.
                if (quickFilter.Count > 1)
                    whereBuilder.Append('(');

                foreach (FilterNode Node in quickFilter) {
                    Parameter = DataMap.Properties.FirstOrDefault(x => x.Name.ToLower() == Node.key.ToLower());
                    if (Parameter != null) {
                        Parameter.CommandFlags["FilterCase"] = QueryBuilder.GetOperator(Node.mark);
                        whereBuilder.Append(QueryBuilder.FilterConstruct(Parameter, Node.value)).Append(" OR ");
                    }
                    else
                        whereBuilder.Append(ColumnKey(Node.key)).Append(" ").Append(QueryBuilder.GetOperatorString(Node.mark)).Append(" '").Append((Node.value ?? "").Replace("'", "''")).Append("' OR ");
                }

                foreach (SortNode Node in sort) {
                    string ColumnName = "";

                    IDataProperty param = DataMap.Properties.FirstOrDefault(x => x.Name.ToLower() == Node.key.ToLower());

                    // A mapped property contributes its column name. An unmapped key has embedded
                    // double quotes doubled before it is quoted.
                    if (param != null)
                        ColumnName = param.ColumnName;
                    else
                        ColumnName = Node.key.Replace("\"", "\"\"");

                    // Only DESC and ASC emit an item. Each item ends in " ,", so the final two
                    // characters are cut later: "\"name\" DESC ,\"id\" ASC ," becomes "\"name\"
                    // DESC ,\"id\" ASC".
                    if (Node.order == dbSortDirection.DESC)
                        sortBuilder.Append('\"').Append(ColumnName).Append("\" DESC ,");
                    else if (Node.order == dbSortDirection.ASC)
                        sortBuilder.Append('\"').Append(ColumnName).Append("\" ASC ,");
                }

                if (whereBuilder.Length > 0) {
                    // The trailing separator is " OR " (4 characters) when quick filters exist,
                    // and " AND " (5 characters) otherwise. For filters a and b with quick filters
                    // c and d, "a AND b AND (c OR d OR " trims to "a AND b AND (c OR d", which is
                    // then wrapped as "(a AND b AND (c OR d))".
                    int trim = quickFilter.Count > 0 ? 4 : 5;
                    if (quickFilter.Count > 1)
                        Where = "(" + whereBuilder.ToString().Substring(0, whereBuilder.Length - trim) + "))";
                    else
                        Where = "(" + whereBuilder.ToString().Substring(0, whereBuilder.Length - trim) + ")";
                }
                
                if (sortBuilder.Length > 0)
                    orderby = sortBuilder.ToString().Substring(0, sortBuilder.Length - 2);
            }

            
            QueryExtender.Where = Where;
            QueryExtender.Sort = orderby;

            return QueryExtender;
        }

        /// <summary>
        /// Only letters, digits, underscore and dot are allowed, so "t.name" passes while "name;"
        /// or an empty key throws ArgumentException.
        /// </summary>
        private static string ColumnKey(string key) {
            if (string.IsNullOrEmpty(key) || !key.All(c => char.IsLetterOrDigit(c) || c == '_' || c == '.'))
                throw new ArgumentException("Invalid filter key: " + key, "key");
            return key;
        }

        /// <summary>
        /// The lists start empty rather than null, so GetExtender can loop over them without
        /// checks.
        /// </summary>
        public PagingExtender() {
            totalPages = 1;
            totalRows = 1;
            pageIndex = 0;
            pageSize = 10;
            filter = new List<FilterNode>();
            sort = new List<SortNode>();
            quickFilter = new List<FilterNode>();
        }
    }

    /// <summary>
    /// key、value、mark
    /// </summary>
    public class FilterNode {
        public string value { get; set; }
        public string key { get; set; }
        /// <summary>
        /// The mark is passed to QueryBuilder, which turns it into an operator.
        /// </summary>
        public string mark { get; set; }

        public string type { get; set; }

        public FilterNode(string Value="",string Key="",string Mark="",string Type="") {
            value = Value;
            mark = Mark;
            key = Key;
            type = Type;
        }
    }

    public class SortNode {
        public string key { get; set; }
        public dbSortDirection order { get; set; }

        /// <summary>
        /// If no direction is given, the sort is ascending.
        /// </summary>
        public SortNode(string key="", dbSortDirection Order= dbSortDirection.ASC) {
            this.key = key;
            order = Order;
        }
    }
}
