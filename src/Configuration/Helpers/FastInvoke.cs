/*
 * Compiles property accessors that take and give the value as object, so a property can be read
 * and written without reflection on each call.
 */
using System;
using System.Linq.Expressions;
using System.Reflection;

namespace Binarytree.Data.Configuration.Helpers
{
	public static class FastInvoke
	{
		/// <summary>
		/// Setter called as setter(obj, value); the value is converted to the property's type.
		/// </summary>
		public static Action<T, object> BuildUntypedSetter<T>(PropertyInfo propertyInfo)
		{
			var target = Expression.Parameter(typeof(T), "target");
			var value = Expression.Parameter(typeof(object), "value");
			var assign = Expression.Assign(
				Expression.Property(Expression.Convert(target, propertyInfo.DeclaringType), propertyInfo),
				Expression.Convert(value, propertyInfo.PropertyType));
			return Expression.Lambda<Action<T, object>>(assign, target, value).Compile();
		}

		/// <summary>
		/// Getter called as getter(obj); the value comes back boxed.
		/// </summary>
		public static Func<T, object> BuildUntypedGetter<T>(PropertyInfo propertyInfo)
		{
			var target = Expression.Parameter(typeof(T), "target");
			var read = Expression.Property(Expression.Convert(target, propertyInfo.DeclaringType), propertyInfo);
			return Expression.Lambda<Func<T, object>>(Expression.Convert(read, typeof(object)), target).Compile();
		}
	}
}
