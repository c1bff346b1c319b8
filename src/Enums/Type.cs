/*
 * Enumerations for command kinds, column data types, entity kinds and sort order, plus dbType,
 * which chooses the database dialect (MsSql by default).
 */
namespace Binarytree.Data.Enums
{
	public enum dbCommandType
	{
		Always = 0,
		Select = 1,
		Insert = 2,
		Update = 3,
		Delete = 4,
		None = 5
	}

	public enum dbDataType
	{
		DBType_integer = 0,
		DBType_decimal = 1,
		DBType_Varchar = 2,
		DBType_Date = 3,
		DBType_Boolean = 4,
	}

	public enum dbObjectType
	{
		Table = 0,
		Function = 1,
		Query = 2
	}

	public enum dbSortDirection
	{
		DESC = 0,
		ASC = 1
	}

	public enum dbType
	{
		MsSql = 0,
		PostgreSQL = 1
	}
}
