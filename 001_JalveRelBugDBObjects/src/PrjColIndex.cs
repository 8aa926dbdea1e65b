/*
 * Column positions for project rows: ID first, then name.
 */
using System.Data.SqlClient;

namespace JalveRel.BugDBObjects 
{
	public class PrjColIndex
	{
		public const int ID   		= 0;
		public const int Name  = 1;
	}
}
