/*
 * One command for the SqlMapper extensions beside it, held as the Dapper package's own command.
 * CommandFlags has the package's values; with caching off the command also gets NoCache.
 */
using System.Data;

namespace Binarytree.Data.Dapper.Custom
{
	public struct CommandDefinition
	{
		internal global::Dapper.CommandDefinition Command { get; }

		public CommandDefinition(string commandText, object parameters, IDbTransaction transaction, int? commandTimeout,
			CommandType? commandType, CommandFlags flags, bool allowCaching)
		{
			Command = new global::Dapper.CommandDefinition(commandText, parameters, transaction, commandTimeout, commandType,
				(global::Dapper.CommandFlags)(allowCaching ? flags : flags | CommandFlags.NoCache));
		}
	}
}
