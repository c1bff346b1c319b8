/*
 * Holds the connection settings a query executor and builder read through IConnectionInfo. Every
 * value comes from the constructor, and each one can be changed later through its public setter.
 */
using Binarytree.Data.Enums;
using System.Data;

namespace Binarytree.Data.Configuration
{
	/// <summary>
	/// Connection info for queries
	/// </summary>
	public class ConnectionInfo : IConnectionInfo
	{
		public IDbConnection Connection { get; set; }
		public string ConnectionString { get; set; }		
		public dbType DatabaseType { get; set; }
		public int TimeOut { get; set; }
		public bool QueryCaching { get; set; }

		/// <summary>
		/// Every argument is optional. With no arguments the instance has no connection or
		/// connection string, uses MsSql and a 3600 timeout, and has caching off.
		/// </summary>
		public ConnectionInfo(
			IDbConnection connection = null,
			string connectionString = null,
			dbType databaseType = dbType.MsSql,
			int timeOut = 3600,
			bool queryCaching = false)
		{
			this.Connection = connection;
			this.ConnectionString = connectionString;			
			this.DatabaseType = databaseType;
			this.TimeOut = timeOut;
			this.QueryCaching = queryCaching;
		}
	}
}
