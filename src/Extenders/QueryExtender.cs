/*
 * Holds the result of GetExtender: the Where and Sort text, paging numbers and two flags. Every
 * string starts empty, Paging and RowCount start false, and Operator starts as And.
 */
using System.Linq.Expressions;

namespace Binarytree.Data.Extenders {
    public class QueryExtender : IQueryExtender {
        public GroupOperator Operator { get; set; }

        public string Sort { get; set; }

        public string Where { get; set; }

        public string Query { get; set; }

        public int totalRows { get; set; }

        public int totalPages { get; set; }

        public int pageIndex { get; set; }

        public int pageSize { get; set; }

        public bool RowCount { get; set; }

        /// <summary>
        /// GetExtender sets Paging and RowCount together, only when both the page size and the page
        /// index are positive.
        /// </summary>
        public bool Paging { get; set; }

        public QueryExtender() {
            Operator = GroupOperator.And;
            Sort = "";
            Where = "";
            Query = "";
            RowCount = false;
            Paging = false;
        }
    }
}
