/*
 * Command behaviour bits; distinct powers of two, so values combine.
 */
using System;

namespace Binarytree.Data.Dapper.Custom
{
	[Flags]
	public enum CommandFlags
	{
		None = 0,
		Buffered = 1,
		Pipelined = 2,
		NoCache = 4,
	}
}
