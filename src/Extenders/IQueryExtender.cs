/*
 * Read-only settings that a query extender passes to IQueryBuilder.Select. It holds static where
 * and sort text, paging inputs and counts that are filled in after the query runs. Only getters
 * are declared, so each implementation decides how and when these values are set, including the
 * counts that only have values after a query has been executed.
 */
using System.Linq;

namespace Binarytree.Data.Extenders
{
	/// <summary>
	/// Interface to extend query results
	/// </summary>
	public interface IQueryExtender
	{
		/// <summary>
		/// Static sort string query
		/// </summary>
		string Sort { get; }

		/// <summary>
		/// Static where string query
		/// </summary>
		string Where { get; }

		string Query { get; }

		/// <summary>
		/// Total rows. Should be filled in only after the returning results from Execute
		/// </summary>
		int totalRows { get; }

		/// <summary>
		/// Total pages. Should be filled in only after the returning results from Execute. PageSize is required and set
		/// </summary>
		int totalPages { get; }

		/// <summary>
		/// Paging value / Pagination Page
		/// </summary>
		int pageIndex { get; }


		/// <summary>
		/// Paging Rows
		/// </summary>
		int pageSize { get; }

		/// <summary>
		/// When true if pageSize is set will return the number of rows
		/// </summary>
		bool RowCount { get; }

		/// <summary>
		/// When true (default) will return pageSize (default 10) rows at a time
		/// </summary>
		bool Paging { get; }
	}
}
