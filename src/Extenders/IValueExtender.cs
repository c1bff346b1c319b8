using System;
using System.Linq;

namespace Binarytree.Data.Extenders
{
	/// <summary>
	/// Interface to extend query result values
	/// </summary>
	public interface IValueExtender
	{
		/// <summary>
		/// Custom conversion method from Database value to type assigned in code
		/// </summary>
		/// <param name="ColumnValue"></param>
		/// <returns></returns>
		/// <example>
		/// <para> return (DateTime) new DateTime().AddSeconds(double.Parse(ColumnValue);
		/// </para> Convert string to DateTime
		/// </example>
		object ReturnValue(object ColumnValue);
	}
}
