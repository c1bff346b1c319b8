/*
 * Read-only counterpart of the members QueryCommand exposes.
 */
using System.Data;

namespace Binarytree.Data.Configuration
{
	public interface IQueryCommand
	{
		string CommandText { get; }
		CommandType CommandType { get; }
		int CommandTimeout { get; }
		object CommandParams { get; }
		IDbTransaction CommandTrans { get; }
		bool Buffering { get; }		
	}
}
