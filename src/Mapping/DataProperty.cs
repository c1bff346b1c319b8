/*
 * The IDataProperty that QueryBuilder reads: every PropertyFlags key starts false, and every
 * command flag the builders read starts at a value that leaves the column as a plain one.
 */
using Binarytree.Data.Enums;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Binarytree.Data.Mapping
{
	public class DataProperty : IDataProperty
	{
		public string Name { get; set; }
		public Type PropertyType { get; set; }
		public string ColumnName { get; set; }
		public Dictionary<PropertyFlags, object> Flags { get; } =
			Enum.GetValues(typeof(PropertyFlags)).Cast<PropertyFlags>().ToDictionary(f => f, f => (object)false);

		/// <summary>
		/// FilterCase: Operator of a filter; ReadOnly: the dbCommandType a read-only column is kept out
		/// of (None: every one); Sort: dbSortDirection; AutoValue, AutoCase, Always, Insert, Update:
		/// IValueExtender or null.
		/// </summary>
		public Dictionary<string, object> CommandFlags { get; } = new Dictionary<string, object>
		{
			{ "FilterCase", Operator.Equal },
			{ "ReadOnly", dbCommandType.None },
			{ "Sort", dbSortDirection.ASC },
			{ "AutoValue", null },
			{ "AutoCase", null },
			{ "Always", null },
			{ "Insert", null },
			{ "Update", null }
		};
	}
}
