/*
 * Runs create, read, update, upsert and delete operations for typed objects against one database
 * connection that it clones from the ConnectionInfo passed to its constructor. Each operation has
 * QueryBuilder produce SQL text for the configured database type, wraps that text in a
 * QueryCommand that uses the stored timeout, and runs it through a new Execute instance. Write
 * operations take the first row the statement returns and merge it back into the object through
 * AssignData, so values produced by the database end up on the returned object. Dispose releases
 * the cloned connection, so other calls must come before it.
 */
using Binarytree.Data.Configuration;
using Binarytree.Data.Extenders;
using System;
using System.Collections.Generic;
using System.Data;
using System.Dynamic;
using System.Linq;

namespace Binarytree.Data
{
    public class SQLExecute : IDisposable
    {
        /// <summary> 
        /// Clone database connection 
        /// Note: This only will work a actual connection is passed in via ConnectionInfo.Connection 
        /// This is used with builder pattern. 
        /// </summary> 
        /// <param name="connection">New database connection</param> 
        /// <returns>Cloned connection</returns> 
        private IDbConnection CloneConnection(IDbConnection connection)
        {
            // A null ConnectionInfo in the constructor also arrives here as null, so building this
            // class without one ends in this ArgumentNullException.
            if (connection == null)
                throw new ArgumentNullException("connection");

            // The connection must implement ICloneable. The clone gives this instance its own
            // connection, and Dispose releases only that connection, not the one the caller passed
            // in.
            return (IDbConnection)(connection as ICloneable).Clone();
        }

        // Sets default settings 
        private Data.Configuration.ConnectionInfo ConnectionInformation = new Data.Configuration.ConnectionInfo(null, null, Enums.dbType.MsSql, 3600, false);

        /// <summary> 
        /// Constructor to instantiate with ConnectionInfo object 
        /// </summary> 
        public SQLExecute(IConnectionInfo ConnectionInfo = null)
        {
            // Setup defaults 
            ConnectionInformation.Connection = CloneConnection(ConnectionInfo?.Connection);
            // Only the connection is cloned. Database type, caching flag and timeout are copied as
            // values and replace the defaults set in the field initializer.
            ConnectionInformation.DatabaseType = ConnectionInfo.DatabaseType;
            ConnectionInformation.QueryCaching = ConnectionInfo.QueryCaching;
            ConnectionInformation.TimeOut = ConnectionInfo.TimeOut;
        }

        public void Dispose()
        {
            // ConnectionInformation is set to null after the first call, so a second Dispose does
            // nothing.
            if (ConnectionInformation != null)
            {
                ConnectionInformation.Connection.Dispose();
                ConnectionInformation = null;
            }
        }

        /// <summary>
        /// True only when the runtime type is exactly List&lt;T&gt;, so an array, another
        /// collection or a subclass of List&lt;T&gt; counts as a single item.
        /// </summary>
        private bool isList<T>(Type Type)
        {
            return (Type.IsGenericType == true && Type == typeof(System.Collections.Generic.List<T>));
        }

        /// <summary>
        /// Gives UpSert one list shape to loop over whether it was handed one object or a list.
        /// </summary>
        private List<T> ToList<T>(dynamic Data, bool isList)
        {
            if (isList == true)
            {
                // Copies the elements into a new list, so later replacements by index do not
                // change the caller's list.
                return new List<T>(Data);
            }
            else
            {
                List<T> Output = new List<T>();
                // Data must convert to T. For a single object, the result is a one-element list.
                Output.Add(Data);
                return Output;
            }
        }

        // Insert 
        public dynamic Insert<T>(List<T> Data = null)
        {
            if (Data == null)
                throw new Exception("SQLExecute:Insert(List<T> Data).InputParameterNull");

            // The loop stores each AssignData result back by index, so working on a copy leaves
            // the caller's list unchanged.
            List<T> Result = new List<T>(Data);
            IDictionary<string, dynamic> AttributeValue = null;

            // Create Execute Object 
            using (Execute Execute = new Execute())
            {
                // SqlQueryBuilder 
                using (QueryBuilder SqlQueryBuilder = new QueryBuilder(ConnectionInformation.DatabaseType))
                {
                    QueryCommand QueryCommand = new QueryCommand();
                    QueryCommand.CommandType = CommandType.Text;
                    QueryCommand.Buffering = false;
                    QueryCommand.CommandTimeout = ConnectionInformation.TimeOut;

                    // One INSERT round trip per element. If one fails, elements already sent stay
                    // inserted, and no list is returned.
                    for (int index = 0; index < Result.Count; index++)
                    {
                        QueryCommand.CommandText = SqlQueryBuilder.Insert<T>(Result[index]);
                        // Indexing with [0] assumes the statement returns at least one row. That
                        // row's column/value pairs are what AssignData writes back onto the
                        // object.
                        AttributeValue = Execute.QueryList(QueryCommand, ConnectionInformation)[0];
                        Result[index] = SqlQueryBuilder.AssignData<T>(Result[index], AttributeValue);
                    }
                }
            }

            // Return the updates list with updated value 
            return Result;
        }

        public dynamic Insert<T>(T Data)
        {
            if (Data == null)
                throw new Exception("SQLExecute:Insert(T Data).InputParameterNull");

            IDictionary<string, dynamic> AttributeValue = null;
            T Result = Data;

            // Create Execute Object 
            using (Execute Execute = new Execute())
            {
                // SqlQueryBuilder 
                using (QueryBuilder SqlQueryBuilder = new QueryBuilder(ConnectionInformation.DatabaseType))
                {
                    QueryCommand QueryCommand = new QueryCommand();
                    QueryCommand.CommandType = CommandType.Text;
                    QueryCommand.Buffering = false;
                    QueryCommand.CommandTimeout = ConnectionInformation.TimeOut;

                    // Follows the same build, execute and merge steps as the list overload, for a
                    // single object.
                    QueryCommand.CommandText = SqlQueryBuilder.Insert<T>(Result);
                    AttributeValue = Execute.QueryList(QueryCommand, ConnectionInformation)[0];
                    Result = SqlQueryBuilder.AssignData<T>(Result, AttributeValue);
                }
            }

            // Return the Object with update 
            return Result;
        }

        // Update 
        public dynamic Update<T>(List<T> Data = null)
        {
            if (Data == null)
                throw new Exception("SQLExecute:Update(List<T> Data).InputParameterNull");

            List<T> Result = new List<T>(Data);
            IDictionary<string, dynamic> AttributeValue = null;

            // Create Execute Object 
            using (Execute Execute = new Execute())
            {
                // SqlQueryBuilder 
                using (QueryBuilder SqlQueryBuilder = new QueryBuilder(ConnectionInformation.DatabaseType))
                {
                    QueryCommand QueryCommand = new QueryCommand();
                    QueryCommand.CommandType = CommandType.Text;
                    QueryCommand.CommandTimeout = ConnectionInformation.TimeOut;
                    QueryCommand.Buffering = false;

                    for (int index = 0; index < Result.Count; index++)
                    {
                        // Each element gets its own UPDATE. The command object is reused, and only
                        // its text changes per element.
                        QueryCommand.CommandText = SqlQueryBuilder.Update<T>(Result[index]);
                        // As with Insert, the first returned row supplies the values merged back
                        // into the element.
                        AttributeValue = Execute.QueryList(QueryCommand, ConnectionInformation)[0];
                        Result[index] = SqlQueryBuilder.AssignData<T>(Result[index], AttributeValue);
                    }
                }
            }

            return Result;
        }

        public dynamic Update<T>(T Data)
        {
            if (Data == null)
                throw new Exception("SQLExecute:Update(T Data).InputParameterNull");

            IDictionary<string, dynamic> AttributeValue = null;
            T Result = Data;

            // Create Execute Object 
            using (Execute Execute = new Execute())
            {
                // SqlQueryBuilder 
                using (QueryBuilder SqlQueryBuilder = new QueryBuilder(ConnectionInformation.DatabaseType))
                {
                    QueryCommand QueryCommand = new QueryCommand();
                    QueryCommand.CommandType = CommandType.Text;
                    QueryCommand.CommandTimeout = ConnectionInformation.TimeOut;
                    QueryCommand.Buffering = false;

                    QueryCommand.CommandText = SqlQueryBuilder.Update<T>(Result);
                    AttributeValue = Execute.QueryList(QueryCommand, ConnectionInformation)[0];
                    Result = SqlQueryBuilder.AssignData<T>(Result, AttributeValue);
                }
            }
            // Return the Object with update 
            return Result;
        }

        // Insert or Update 
        private T UpdateInsert<T>(T Data, QueryExtender QueryExtender = null)
        {
            // SqlQueryBuilder 
            using (QueryBuilder SqlQueryBuilder = new QueryBuilder(ConnectionInformation.DatabaseType))
            {
                // The QueryExtender is passed through to the upsert text builder unchanged and may
                // be null.
                string CommandText = SqlQueryBuilder.UpSert<T>(Data, QueryExtender);

                // Create Execute Object 
                using (Execute Execute = new Execute())
                {
                    QueryCommand QueryCommand = new QueryCommand();
                    QueryCommand.CommandType = CommandType.Text;
                    QueryCommand.CommandText = CommandText;
                    QueryCommand.CommandTimeout = ConnectionInformation.TimeOut;
                    QueryCommand.Buffering = false;

                    // Runs the upsert and takes its first returned row, which must exist, as the
                    // values to assign back onto Data.
                    IDictionary<string, dynamic> AttributeValue = Execute.QueryList(QueryCommand, ConnectionInformation)[0];
                    Data = SqlQueryBuilder.AssignData<T>(Data, AttributeValue);
                }
            }

            return Data;
        }

        public dynamic UpSert<T>(dynamic Data, QueryExtender QueryExtender = null)
        {
            // T is the element type, while Data may be a T or a List<T>. For example,
            // UpSert<Person>(new List<Person>{a, b}) sees a list and returns List<Person>, but
            // UpSert<Person>(a) returns a single Person.
            bool listUpdate = isList<T>(Data.GetType());

            List<T> SafeData = ToList<T>(Data, listUpdate);

            using (QueryBuilder SqlQueryBuilder = new QueryBuilder(ConnectionInformation.DatabaseType))
            {
                for (int index = 0; index < SafeData.Count; index++)
                {
                    T Result = SafeData[index];

                    // Assign default value based on data type. 
                    Result = SqlQueryBuilder.DefaultData<T>(Result, Enums.dbCommandType.Always);

                    // Each element is upserted in its own round trip, so one element's failure
                    // leaves earlier ones already written.
                    SafeData[index] = UpdateInsert<T>(Result, QueryExtender);
                }
            }

            // The return shape matches the input: a single object gives back SafeData[0], and a
            // List<T> gives back the list.
            if (listUpdate == false)
                return SafeData[0];

            return SafeData;
        }

        // Delete 
        public bool Delete<T>(dynamic Data)
        {
            // SqlQueryBuilder 
            using (QueryBuilder SqlQueryBuilder = new QueryBuilder(ConnectionInformation.DatabaseType))
            {
                // The DELETE text runs through NonQuery, so no affected-row count is checked. The
                // method returns true whenever no exception is thrown.
                NonQuery(SqlQueryBuilder.Delete<T>(Data));
            }

            return true;
        }

        public List<T> Query<T>(string Query)
        {
            using (Execute Execute = new Execute())
            {
                QueryCommand QueryCommand = new QueryCommand();
                QueryCommand.CommandType = CommandType.Text;
                // The SQL text is passed through as given and its rows are mapped to T.
                QueryCommand.CommandText = Query;
                QueryCommand.CommandTimeout = ConnectionInformation.TimeOut;
                QueryCommand.Buffering = false;

                return Execute.QueryList<T>(QueryCommand, ConnectionInformation);
            }
        }

        // Select 
        public dynamic Select<T>(IQueryExtender Extender = null, bool SingleRow = false)
        {
            using (Execute Execute = new Execute())
            {
                using (QueryBuilder SqlQueryBuilder = new QueryBuilder(ConnectionInformation.DatabaseType))
                {
                    // The extender may be null. When it is null or paging is off, the method goes
                    // to the non-paged branch below.
                    string Command = SqlQueryBuilder.Select<T>(Extender);

                    QueryCommand QueryCommand = new QueryCommand();
                    QueryCommand.CommandType = CommandType.Text;
                    QueryCommand.CommandText = Command;
                    QueryCommand.CommandTimeout = ConnectionInformation.TimeOut;
                    QueryCommand.Buffering = false;

                    dynamic Result = null;
                    if (Extender != null)
                    {
                        // Run Query by Paging 
                        if (Extender.Paging == true)
                        {
                            // Execute with paging on 
                            Result = Execute.QueryList(QueryCommand, ConnectionInformation);

                            int Page = 0;
                            int Rows = 0;

                            if (Result.Count > 0)
                            {
                                // The total record count comes from the RowsCount column of the
                                // first row. An empty result leaves Rows at 0 and pages at 0.
                                Rows = Convert.ToInt32(Result[0].RowsCount);
                            }

                            //Pager 
                            if (Rows > 0)
                            {
                                // Page count is rounded up. For example, Rows 45 with pageSize 10
                                // gives 4 with remainder 5, so pages becomes 5. When Rows is above
                                // zero, a pageSize of zero throws DivideByZeroException.
                                Page = Rows / Extender.pageSize;

                                int extra = 0;
                                System.Math.DivRem(Rows, Extender.pageSize, out extra);
                                if (extra > 0)
                                {
                                    Page = Page + 1;
                                }
                            }

                            // The paged result is an ExpandoObject with pages, Records and the raw
                            // rows in Data, not a List<T>.
                            dynamic Output = new ExpandoObject();
                            Output.pages = Page;
                            Output.Records = Rows;
                            Output.Data = Result;

                            //Return the information 
                            return Output;
                        }
                    }

                    // Execute with paging off 
                    if (SingleRow == true)
                        return Execute.QueryList<T>(QueryCommand, ConnectionInformation).FirstOrDefault();
                    // With SingleRow set, FirstOrDefault returns default(T) when no row matches,
                    // which is null for reference types. Without it, the full typed list is
                    // returned.
                    return Execute.QueryList<T>(QueryCommand, ConnectionInformation);
                }
            }
        }

        // Non Query 
        public void NonQuery(string Query)
        {
            // Create Execute Object 
            using (Execute Execute = new Execute())
            {
                QueryCommand QueryCommand = new QueryCommand();
                QueryCommand.CommandType = CommandType.Text;
                QueryCommand.CommandText = Query;
                QueryCommand.CommandTimeout = ConnectionInformation.TimeOut;
                QueryCommand.Buffering = false;

                // Nothing is returned, so any count of affected rows that Execute produces is not
                // passed to callers such as Delete.
                Execute.NonQuery(QueryCommand, ConnectionInformation);
            }
        }
    }
}
