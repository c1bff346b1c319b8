/*
 * Carries the text, type, timeout, parameters, transaction and buffering choice of one command.
 * IExecute methods take an instance together with an IConnectionInfo.
 */
using System.Data;

namespace Binarytree.Data.Configuration
{
	/// <summary>
	/// Class containing query information used by the Execute object.
	/// </summary>
	public class QueryCommand
	{
		public string CommandText { get; set; }
		public CommandType CommandType { get; set; }
		public int CommandTimeout { get; set; }
		/// <summary>
		/// Typed as object, so the executor decides what shapes of parameter value it accepts.
		/// </summary>
		public object CommandParams { get; set; }
		public IDbTransaction CommandTrans { get; set; }
		public bool Buffering { get; set; }

		//Constructor
		public QueryCommand(
			string commandText = "",
			CommandType commandType = CommandType.Text,
			int commandTimeout = 3600,
			object commandParams = null,
			IDbTransaction commandTrans = null,
			bool buffering = false)
		{
			this.CommandText = commandText;
			this.CommandType = commandType;
			// This default of 3600 is the same as the TimeOut default in ConnectionInfo, but the
			// two are separate values and neither is read from the other.
			this.CommandTimeout = commandTimeout;
			this.CommandParams = commandParams;
			this.CommandTrans = commandTrans;
			this.Buffering = buffering;
		}
	}
}
