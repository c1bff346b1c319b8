/*
 * Runs Dapper queries and commands against a private clone of a connection, taken at construction
 * or from the connection info on each call. Every public method first swaps in a fresh clone when
 * one is supplied, then builds a CommandDefinition that merges the command's settings with
 * connection-wide defaults, then runs it. Dispose closes and disposes whichever clone was held
 * last.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Binarytree.Data.Configuration;
using Binarytree.Data.Dapper.Custom;

namespace Binarytree.Data
{
    class Execute : IExecute, IDisposable
    {
        private IDbConnection sqlConnection = null;
        /// <summary>
        /// Cloning through ICloneable gives this class its own connection object, so Dispose acts
        /// on the copy rather than the caller's instance. The clone held before is disposed.
        /// </summary>
        private IDbConnection CloneConnection(IDbConnection connection)
        {
            if (connection == null) throw new ArgumentNullException("connection");
            sqlConnection?.Dispose();
            return (IDbConnection)(connection as System.ICloneable).Clone();
        }

       
        public Execute(IDbConnection Connection = null)
        {
            if (Connection != null)
                sqlConnection = CloneConnection(Connection);
        }
       

        /// <summary>
        /// A positive per-command timeout wins over the connection default: with TimeOut 30,
        /// CommandTimeout 0 gives 30 and CommandTimeout 60 gives 60. Buffering picks the Buffered
        /// flag, otherwise None; caching comes only from the connection info.
        /// </summary>
        CommandDefinition GetCommandDefinition(Configuration.QueryCommand Command, Configuration.IConnectionInfo ConnectionInfo)
        {
            Dapper.Custom.CommandFlags flags = Dapper.Custom.CommandFlags.None;
            int TimeOut = ConnectionInfo.TimeOut;

            if (Command.Buffering)
                flags = Dapper.Custom.CommandFlags.Buffered;

            if (Command.CommandTimeout > 0)
                TimeOut = Command.CommandTimeout;

            return new CommandDefinition(Command.CommandText, Command.CommandParams, Command.CommandTrans,
                                         TimeOut, Command.CommandType, flags, ConnectionInfo.QueryCaching);

        }
        public List<T> QueryList<T>(Configuration.QueryCommand Command, Configuration.IConnectionInfo ConnectionInfo)
        {
            // A supplied connection replaces the clone from the constructor; with neither,
            // sqlConnection stays null.
            if (ConnectionInfo.Connection != null)
                sqlConnection = CloneConnection(ConnectionInfo.Connection);

            var result = sqlConnection.Query<T>(GetCommandDefinition(Command, ConnectionInfo));
            return result.ToList();
        }
        public List<dynamic> QueryList(Configuration.QueryCommand Command, Configuration.IConnectionInfo ConnectionInfo)
        {
            if (ConnectionInfo.Connection != null)
                sqlConnection = CloneConnection(ConnectionInfo.Connection);

            var result = sqlConnection.Query(GetCommandDefinition(Command, ConnectionInfo));
            return result.ToList();
        }

        public Object Query(Configuration.QueryCommand Command, Configuration.IConnectionInfo ConnectionInfo)
        {
            // The rows of QueryList, copied into a list, so they outlive the clone that Dispose or the next call releases.
            return QueryList(Command, ConnectionInfo);
        }
        public bool NonQuery(Configuration.QueryCommand Command, Configuration.IConnectionInfo ConnectionInfo)
        {
            if (ConnectionInfo.Connection != null)
                sqlConnection = CloneConnection(ConnectionInfo.Connection);

            sqlConnection.Execute(GetCommandDefinition(Command, ConnectionInfo));
            // The result is true whenever Execute returns without throwing; the affected row count
            // is not used.
            return true;
        }


        public void Dispose()
        {
            try
            {
                if (sqlConnection != null)
                    if (sqlConnection.State == ConnectionState.Open)
                        sqlConnection.Close();
            }
            catch
            {
                throw;
            }
            finally
            {
                // Runs even if Close throws, so the clone is disposed either way.
                if (sqlConnection != null)
                    sqlConnection.Dispose();
            }
        }

    }
}
