/*
 * IDbConnection extensions that run a custom CommandDefinition through the Dapper package.
 */
using System.Collections.Generic;
using System.Data;

namespace Binarytree.Data.Dapper.Custom
{
	public static class SqlMapper
	{
		public static IEnumerable<T> Query<T>(this IDbConnection connection, CommandDefinition command)
		{
			return global::Dapper.SqlMapper.Query<T>(connection, command.Command);
		}

		/// <summary>
		/// Rows as dynamic objects, each also an IDictionary&lt;string, object&gt; of its columns
		/// </summary>
		public static IEnumerable<dynamic> Query(this IDbConnection connection, CommandDefinition command)
		{
			return global::Dapper.SqlMapper.Query<dynamic>(connection, command.Command);
		}

		public static int Execute(this IDbConnection connection, CommandDefinition command)
		{
			return global::Dapper.SqlMapper.Execute(connection, command.Command);
		}

		/// <summary>
		/// The first column of the first row converted to T; NULL or no row gives default(T)
		/// </summary>
		public static T ExecuteScalar<T>(this IDbConnection connection, CommandDefinition command)
		{
			return global::Dapper.SqlMapper.ExecuteScalar<T>(connection, command.Command);
		}
	}
}
