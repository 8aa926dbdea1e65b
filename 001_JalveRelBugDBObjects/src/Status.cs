/*
 * Reads the status table: the full list ordered by status_id, whose column positions StatColIndex
 * records, and the lookup of one status ID by name inside the caller's transaction.
 */
using System.Data;
using System.Data.SqlClient;

namespace JalveRel.BugDBObjects
{
	/// <summary>
	/// 列位置定義
	/// </summary>
	public class StatColIndex {
		public const int ID				= 0;
		public const int Name			= 1;
		public const int Memo			= 2;
	}

	/// <summary>
	/// ステータステーブルのアクセスクラス。
	/// </summary>
	public class Status : DBBase
	{
		/// <summary>
		/// ステータス情報の検索
		/// </summary>
		/// <returns>ステータス情報</returns>
		public DataTable GetStatusList() 
		{
			SqlCommand	selectSQL = new SqlCommand();

			selectSQL.CommandText = "SELECT status_id, status_name, memo FROM status\n";
			selectSQL.CommandText += "ORDER BY status_id\n";

			DataTable	resultList = GetDataTable(selectSQL);
			return resultList;
		}

		/// <summary>
		/// ステータス情報の検索
		/// </summary>
		/// <param name="statusName">ステータス名</param>
		/// <param name="trans">トランザクション</param>
		/// <param name="connection">コネクション</param>
		/// <returns>ステータス情報（ステータスIDが-1の場合は引数のステータスは登録されていない）</returns>
		public int GetStatusIDByName(string statusName, SqlTransaction trans, SqlConnection connection) 
		{
			SqlCommand	selectSQL = new SqlCommand();

			selectSQL.CommandText = "SELECT status_id FROM status\n";
			selectSQL.CommandText += "WHERE status_name = @Name\n";

			selectSQL.Parameters.Add("@Name", SqlDbType.VarChar);
			// A null name is sent as an empty string rather than as a null value.
			selectSQL.Parameters["@Name"].Value = (statusName == null) ? "" : statusName;

			selectSQL.Connection = connection;
			selectSQL.Transaction = trans;

			DataTable statusList = GetDataTable(selectSQL);

			// -1 means no status has this name; when several rows match, the first row returned is
			// used.
			if(statusList.Rows.Count == 0){
				return -1;
			}
			return int.Parse(statusList.Rows[0][0].ToString());
		}
	}
}
