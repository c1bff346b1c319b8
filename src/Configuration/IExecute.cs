/*
 * Runs a QueryCommand against IConnectionInfo, returning typed rows, one object, or a bool;
 * disposable.
 */
using System;
using System.Collections.Generic;

namespace Binarytree.Data.Configuration
{
	public interface IExecute : IDisposable
	{
		List<T> QueryList<T>(QueryCommand Query, IConnectionInfo ConnectionInfo);
		object Query(QueryCommand Query, IConnectionInfo ConnectionInfo);
		bool NonQuery(QueryCommand Query, IConnectionInfo ConnectionInfo);
	}
}
