/*
 * Read-only view of connection settings. ConnectionInfo implements it with public setters, so code
 * that holds only the interface can read the values but cannot change them.
 */
using System.Data;
using Binarytree.Data.Enums;

namespace Binarytree.Data.Configuration
{
	/// <summary>
	/// Interface used as a parameter in the classes Execute, SQLExecute and SQLExecuteTrans
	/// </summary>
	public interface IConnectionInfo
	{
		/// <summary>
		/// Database connection
		/// </summary>
		IDbConnection Connection { get; }

		/// <summary>
		/// Connection string
		/// </summary>
		/// <example>
		/// <para>MsSql</para>
		/// Data Source=MyServer;Initial Catalog=MyDataBase;Integrated Security=True; Connection Timeout=30.
		/// <para>PostgreSQL</para>
		/// User ID=MyUser;Password=MyPassword;Host=MyHost;Port=MyPort;Database=MyDataBase;Pooling=true;Encoding=UTF8
		/// </example>
		string ConnectionString { get; }
		
		/// <summary>
		/// Type of Database. The value determines the types of query to be built
		/// </summary>
		dbType DatabaseType { get; }

		/// <summary>
		/// Time allowed to execute the query
		/// </summary>
		int TimeOut { get; }

		/// <summary>
		/// Lets Dapper keep the query's plan in its cache. ConnectionInfo sets it to false unless the caller passes true.
		/// </summary>
		bool QueryCaching { get; }
	}
}
