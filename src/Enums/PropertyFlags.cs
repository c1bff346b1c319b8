/*
 * Plain sequential values used as keys in IDataProperty.Flags.
 */
namespace Binarytree.Data.Enums
{
	public enum PropertyFlags
	{
		isKey = 0,
		isNullable = 1,
		isSort = 2,
		isIgnored = 3,
		isReadOnly = 4,
		isAuto = 5,
		isFilter = 6,
		isConverted = 7
	}
}
