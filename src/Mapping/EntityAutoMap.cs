/*
 * The map QueryBuilder.GetMapper falls back to: the table is named after the class and each public
 * property is a column of the same name. A map class of the entity's own derives from it and sets
 * keys, flags and names in its parameterless constructor.
 */
using Binarytree.Data.Enums;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;

namespace Binarytree.Data.Mapping
{
	public class EntityAutoMap<T> : IDataMap<T>
	{
		public string EntityName { get; set; } = typeof(T).Name;
		public dbObjectType EntityType { get; set; } = dbObjectType.Table;
		public IList<IDataProperty> Properties { get; } = typeof(T).GetProperties()
			.Select(p => (IDataProperty)new DataProperty { Name = p.Name, PropertyType = p.PropertyType, ColumnName = p.Name })
			.ToList();
		public Dictionary<string, string> QueryTemplates { get; } = new Dictionary<string, string>();

		/// <summary>
		/// The mapped column of a property, to set its flags and name
		/// </summary>
		protected DataProperty Map(Expression<Func<T, object>> property)
		{
			string name = MappingHelper.GetProperty(property).Name;
			return (DataProperty)Properties.First(p => p.Name == name);
		}
	}
}
