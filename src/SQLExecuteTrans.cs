using System;
using System.Collections.Generic;
using System.Linq;
using System.Data;
using Binarytree.Data.Configuration;
using Binarytree.Data.Extenders;
using Binarytree.Data.Dapper.Custom;
using Binarytree.Data.Enums;

namespace Binarytree.Data
{
	/// <summary>
	/// Queries in a transaction.
	/// </summary>
	public class SQLExecuteTrans : IDisposable

	{
		/// <summary>
		/// Databases Connections.
		/// </summary>
		ConnectionInfo _connection_info = new ConnectionInfo(null, null, dbType.MsSql, 3600, false);

		/// <summary>
		/// Databases Transaction...
		/// </summary>
		private IDbTransaction _transaction;


		/// <summary>
		/// Get or Set last error if Exists.
		/// </summary>
		public Exception last_error { get; private set; } = null;

		/// <summary>
		/// Constructor, database connection.
		/// </summary>
		public SQLExecuteTrans(IConnectionInfo connection_info = null)
		{
			if (connection_info == null) throw new ArgumentException("connection");

			_connection_info.Connection = ((ICloneable)connection_info.Connection).Clone() as IDbConnection;
			_connection_info.DatabaseType = connection_info.DatabaseType;
			_connection_info.QueryCaching = connection_info.QueryCaching;
			_connection_info.TimeOut = connection_info.TimeOut;

		}

		public void Dispose()
		{
			RollbackTransaction();
			if (_connection_info != null)
			{
				_connection_info.Connection.Dispose();
				_connection_info = null;
			}
		}

		/// <summary>
		/// Create Transaction..
		/// </summary>
		public bool BeginTransaction()
		{
			try
			{
				last_error = null;
				if (_connection_info.Connection.State != ConnectionState.Open) _connection_info.Connection.Open();
				_transaction = _connection_info.Connection.BeginTransaction();
				return true;
			}
			catch (Exception e)
			{
				last_error = e;
				return false;
			}
		}

		/// <summary>
		/// Commit Transaction changes..
		/// </summary>
		public bool CommitTransaction()
		{
			try
			{
				last_error = null;
				if (_transaction == null) return false;
				_transaction.Commit();
				_connection_info.Connection.Close();
				return true;
			}
			catch (Exception e)
			{
				last_error = e;
				return false;
			}
			finally
			{
				_transaction = null;
			}
		}

		/// <summary>
		/// Rollback Transaction submited changes...
		/// </summary>
		public bool RollbackTransaction()
		{
			try
			{
				last_error = null;
				if (_transaction == null) return false;
				_transaction.Rollback();
				_connection_info.Connection.Close();
				return true;
			}
			catch (Exception e)
			{
				last_error = e;
				return false;
			}
			finally
			{
				_transaction = null;
			}
		}

		/// <summary>
		/// Run Update Command , dont out result(s).
		/// </summary>
		public object UpdateNE<T>(object data = null)
		{
			try
			{
				last_error = null;
				Update<T>(data);
				return true;
			}
			catch (Exception e)
			{
				last_error = e;
				return false;
			}
		}

		/// <summary>
		/// Run Update Command..
		/// </summary>
		public object Update<T>(object data = null)
		{
			var IsList = isList<T>(data.GetType());
			List<T> data_list = ToList<T>(data, IsList);
			using (var query = new QueryBuilder(_connection_info.DatabaseType))
			{
				for (int i = 0; i < data_list.Count; i++)
				{
					var obj = data_list[i];
					object update_data = query.DefaultData<T>(obj, dbCommandType.Update);
					CommandDefinition cmd = new CommandDefinition(query.Update<T>(update_data), null, _transaction, commandTimeout: _connection_info.TimeOut, commandType: CommandType.Text, flags: CommandFlags.None, allowCaching: false);
					var list = _connection_info.Connection.Query(cmd).ToList();
					IDictionary<string, object> dictionary = list[0];
					data_list[i] = query.AssignData<T>(update_data, dictionary);
				}
				if (IsList) return data_list;
				return data_list[0];
			}
		}

		/// <summary>
		/// Run Insert Command, dont out result(s).
		/// </summary>
		public bool InsertNE<T>(T data, QueryExtender extender = null)
		{
			try
			{
				last_error = null;
				Insert<T>(data, extender);
				return true;
			}
			catch (Exception e)
			{
				last_error = e;
				return false;
			}
		}

		/// <summary>
		/// Run Insert Command, dont out result(s).
		/// </summary>
		public bool InsertNE<T>(List<T> data, QueryExtender extender = null)
		{
			try
			{
				last_error = null;
				Insert<T>(data, extender);
				return true;
			}
			catch (Exception e)
			{
				last_error = e;
				return false;
			}
		}

		/// <summary>
		/// Run Insert Command, Out Result(s).
		/// </summary>
		public List<T> Insert<T>(List<T> data, QueryExtender extender = null)
		{
			return DoInsert(data, extender);
		}

		/// <summary>
		/// Run Insert Command, Out Result(s).
		/// </summary>
		public T Insert<T>(T data, QueryExtender extender = null)
		{
			List<T> list = new List<T>() { data };
			return DoInsert(list, extender)[0];
		}

		List<T> DoInsert<T>(List<T> data, QueryExtender extender)
		{
			using (var query = new QueryBuilder(_connection_info.DatabaseType))
			{
				for (int i = 0; i < data.Count; i++)
				{
					T obj = data[i];
					object insert_data = query.DefaultData<T>(obj, dbCommandType.Always);
					CommandDefinition cmd = new CommandDefinition(query.Insert<T>(insert_data), null, _transaction, commandTimeout: _connection_info.TimeOut, commandType: CommandType.Text, flags: CommandFlags.None, allowCaching: false);
					var list = _connection_info.Connection.Query(cmd).ToList();
					IDictionary<string, object> dictionary = list[0];
					data[i] = query.AssignData<T>(insert_data, dictionary);
				}
				return data;
			}
		}

		/// <summary>
		/// Run Delete Command..
		/// </summary>
		public bool Delete<T>(object data)
		{
			using (var query = new QueryBuilder(_connection_info.DatabaseType))
			{
				NonQuery(query.Delete<T>(data));
				return true;
			}
		}

		/// <summary>
		/// Run a SQL Select Query (NE ( No Exception )).
		/// </summary>
		public List<T> QueryNE<T>(string sql)
		{
			try
			{
				last_error = null;
				return Query<T>(sql);
			}
			catch (Exception e)
			{
				last_error = e;
				return null;
			}
		}

		/// <summary>
		/// Run a SQL Select Query .
		/// </summary>
		public List<T> Query<T>(string sql)
		{
			var cmd = new CommandDefinition(sql, null, _transaction, commandTimeout: _connection_info.TimeOut, commandType: CommandType.Text, flags: CommandFlags.None, allowCaching: _connection_info.QueryCaching);
			return _connection_info.Connection.Query<T>(cmd).ToList();
		}

		/// <summary>
		/// Run SQL Query (including csharp variables , NE ( No Exception )).
		/// </summary>
		public int? NonQueryNE(string query)
		{
			try
			{
				last_error = null;
				return NonQuery(query);
			}
			catch (Exception e)
			{
				last_error = e;
				return null;
			}

		}

		/// <summary>
		/// Run SQL Query (including csharp variables).
		/// </summary>
		public int NonQuery(string Query)
		{
			var cmd = new CommandDefinition(Query, null, _transaction, commandTimeout: _connection_info.TimeOut, commandType: CommandType.Text, flags: CommandFlags.None, allowCaching: _connection_info.QueryCaching);
			return _connection_info.Connection.Execute(cmd);
		}
	

		/// <summary>
		/// Run SQL Query Scalar (First Record, First Parameter )
		/// </summary>
		public T ExecuteScalar<T>(string query)
		{
			var cmd = new CommandDefinition(query, null, _transaction, commandTimeout: _connection_info.TimeOut, commandType: CommandType.Text, flags: CommandFlags.None, allowCaching: _connection_info.QueryCaching);
			return _connection_info.Connection.ExecuteScalar<T>(cmd);
		}

		/// <summary>
		/// Run SQL Query Scalar (First Record, First Parameter ) (NE ( No Exception ) )
		/// </summary>
		public T ExecuteScalarNE<T>(string query)
		{
			try
			{
				last_error = null;
				return ExecuteScalar<T>(query);
			}
			catch (Exception e)
			{
				last_error = e;
				return default(T);
			}
		}

		/// <summary>
		/// Check type is List<T> .
		/// </summary>
		private bool isList<T>(Type Type)
		{
			return Type.IsGenericType && Type == typeof(List<T>);
		}

		/// <summary>
		/// Convert Object to List<T>.
		/// </summary>
		private List<T> ToList<T>(object Data, bool isList)
		{
			if (isList)
			{
				return new List<T>((List<T>)Data);
			}
			else
			{
				List<T> list = new List<T>();
				list.Add((T)Data);
				return list;
			}
		}


	}
}
