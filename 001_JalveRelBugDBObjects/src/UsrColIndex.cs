/*
 * Holds fixed column positions for indexing user rows by number, with positions 8 and 9 kept apart
 * from 0 to 7.
 */
using System.Data.SqlClient;

namespace JalveRel.BugDBObjects
{
	/// <summary>
	/// 列位置定義
	/// </summary>
	public class UsrColIndex {
		public const int No				= 0;
		public const int ID				= 1;
		public const int Pass			= 2;
		public const int Name			= 3;
		public const int PermissionID	= 4;
		public const int PageSize		= 5;
		public const int NewWindow		= 6;
		public const int ProjectID		= 7;

		public const int PermissionName	= 8;
		public const int BugListItems	= 9;
	}
}
