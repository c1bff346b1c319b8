using Binarytree.Data.Enums;
using System.Collections.Generic;

namespace Binarytree.Data.Mapping
{
	/// <summary>
	/// Interface that defines the constructor for a database mapping
	/// </summary>
	public interface IDataMap
	{
		/// <summary>
		/// Name or entity to be used in the queries. Name must match database
		/// </summary>
		/// <example>
		/// Table name, View name, Function name etc.
		/// </example>
		string EntityName { get; }

		/// <summary>
		/// Entity type. Value will determine which entity query will be built
		/// </summary>
		dbObjectType EntityType { get; }

		/// <summary>
		/// Table columns collections. Columns are mapped using the IDataProperty interface
		/// </summary>
		IList<IDataProperty> Properties { get; }

		/// <summary>
		/// Overide standard sql execution language
		/// </summary>
		Dictionary<string, string> QueryTemplates { get; }
	}

	/// <summary>
	/// Database mapping of the entity T; QueryBuilder.GetMapper looks for a class that implements it
	/// </summary>
	public interface IDataMap<T> : IDataMap
	{
	}
}
