/*
 * Reads the priority table, either as an ordered list or as a lookup of one ID by its name.
 */
using System.Data;
using System.Data.SqlClient;

namespace JalveRel.BugDBObjects 
{
	public class PriorityColIndex
	{
		public const int ID   		= 0;
		public const int Name  = 1;
		public const int Memo      = 2;
	}

	/// <summary>
	/// 優先度データのアクセスを行うオブジェクトです。
	/// </summary>
	public class Priority : DBBase
	{
		#region 取得処理

		public DataTable GetPriorityList()
		{
			SqlCommand cmd = new SqlCommand();
			cmd.CommandText = "SELECT priority_id, priority_name, memo FROM priority\n";
			cmd.CommandText += "ORDER BY priority_id\n";
			DataTable dt = GetDataTable(cmd);

			return dt;
		}

		/// <summary>
		/// With bAddUnSelected, a placeholder row with ID -1 is inserted at position 0, so the list
		/// starts with that entry, followed by the ID-ordered rows.
		/// </summary>
		public DataTable GetPriorityList(bool bAddUnSelected)
		{
			DataTable dt = GetPriorityList();

			if (bAddUnSelected)
			{
				DataRow newRow = dt.NewRow();
				newRow[PriorityColIndex.ID] = -1;
				newRow[PriorityColIndex.Name] = "－未入力－";
				newRow[PriorityColIndex.Memo] = "－未入力－";
				dt.Rows.InsertAt(newRow, 0);
			}

			return dt;
		}

		//DBデータを取得
		public int GetPriorityIDByName(string priorityName, SqlTransaction trans, SqlConnection connection)
		{
			// Runs on the caller's connection and transaction. It returns -1 when no priority has
			// the name, and the first row's ID when several do.
			SqlCommand cmd = new SqlCommand();
			cmd.CommandText = "SELECT priority_id FROM priority\n";
			cmd.CommandText += "WHERE priority_name = @PriorityName\n";
			cmd.Parameters.Add("@PriorityName", SqlDbType.VarChar);
			cmd.Parameters["@PriorityName"].Value = priorityName ?? string.Empty;


			cmd.Connection = connection;
			cmd.Transaction = trans;

			DataTable dt = GetDataTable(cmd);
			if (dt.Rows.Count == 0)
			{
				return -1;
			}
			else
			{
				return int.Parse(dt.Rows[0][0].ToString());
			}
		}

        #endregion
	}
}
