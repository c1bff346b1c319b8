/*
 * Any part of a query that renders itself as SQL text.
 */
namespace Binarytree.Data.Extenders
{
	public interface IExtender
	{
		string Sql();
		
		bool isFilter { get; }
	}
}
