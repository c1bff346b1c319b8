/*
 * Contract for SQL generation in one dialect. Each builder method turns column names, a where
 * fragment and an IDataMap into statement text, and the Convert methods render single values as
 * SQL fragments.
 */
using Binarytree.Data.Extenders;
using Binarytree.Data.Mapping;
using System;

namespace Binarytree.Data.Configuration
{
	public interface IQueryBuilder : IDisposable
	{
		/// <summary>
		/// Settable strings paired as a start and end delimiter in generated SQL.
		/// </summary>
		string DelimiterStart { get; set; }
		string DelimiterEnd { get; set; }
		string ConvertToDate(object Value);
		string ConvertToDate_TimeSpan(object Value);
		string ConvertToBoolean(object Value);
		string ConvertToUnicode(object Value);

		//--- Query Builders ---//
		string Select(string[] Columns, string Where, string[] OrderBy, IQueryExtender QueryExtender, IDataMap DataMap);
		string UpSert(string[] Columns, string Where, IDataMap DataMap);
		string Insert(string[] Columns, string Where, IDataMap DataMap);
		string Update(string[] Columns, string Where, IDataMap DataMap);
		string Delete(string Where, IDataMap DataMap);
	}
}
