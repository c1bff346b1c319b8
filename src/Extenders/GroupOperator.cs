/*
 * Joins filter conditions with either And or Or.
 */
namespace Binarytree.Data.Extenders
{
	public enum GroupOperator
	{
		And = 0,
		Or = 1
	}
}
