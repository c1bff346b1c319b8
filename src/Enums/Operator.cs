/*
 * Comparison operators available to filter conditions, numbered from zero upward.
 */
namespace Binarytree.Data.Enums
{
	public enum Operator
	{
		Greater = 0,
		GreaterOrEqual = 1,
		Less = 2,
		LessOrEqual = 3,
		Equal = 4,
		Different = 5,
		In = 6,
		NotIn = 7,
		Like = 8,
		Contain = 9,
		StartWith = 10,
		Is = 11
	}
}
