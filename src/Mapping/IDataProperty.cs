/*
 * Describes how one entity property maps to a database column; IDataMap.Properties holds these.
 */
using Binarytree.Data.Enums;
using System;
using System.Collections.Generic;

namespace Binarytree.Data.Mapping
{
	/// <summary>
	/// Flags keyed by PropertyFlags can carry an object value as well as being present or absent.
	/// </summary>
	public interface IDataProperty
	{
		/// <summary>
		/// Property name
		/// </summary>
		string Name { get; }

		/// <summary>
		/// Property type
		/// </summary>
		Type PropertyType { get; }

		/// <summary>
		/// Database column name (not aliases are allowed)
		/// </summary>
		string ColumnName { get; }

		/// <summary>
		/// Flags that the sql statement builders use
		/// </summary>
		Dictionary<PropertyFlags, object> Flags { get; }

		/// <summary>
		/// Flags that will extend the query builders for each db table column
		/// </summary>
		Dictionary<string, object> CommandFlags { get; }
	}
}
