/*
 * Reads the member a property lambda such as x => x.Name points at.
 */
using System.Linq.Expressions;
using System.Reflection;

namespace Binarytree.Data.Mapping
{
	public static class MappingHelper
	{
		/// <summary>
		/// The member of x => x.Prop; a value-type property comes boxed in a Convert, which is looked through
		/// </summary>
		public static MemberInfo GetProperty(LambdaExpression expression)
		{
			Expression body = expression.Body;
			if (body is UnaryExpression unary && body.NodeType == ExpressionType.Convert)
				body = unary.Operand;
			return ((MemberExpression)body).Member;
		}
	}
}
