/*
 * Reads and updates the permission table, which has rows per permission ID, form and control.
 * GetPmsDetail returns control-level rows for one user's permission on one form, GetPmsID lists
 * permission IDs, and GetPmsHead collapses one permission to a row per form. NewRow builds a row
 * in that head layout, and UpdatePms writes such a row back inside its own transaction.
 */
using System;
using System.Data;
using System.Data.SqlClient;

namespace JalveRel.BugDBObjects 
{
	/// <summary>
	/// Column positions in the GetPmsDetail result, matching its SELECT order.
	/// </summary>
	public class PmsDetailColIndex
	{
		public const int PermissionID    = 0;
		public const int FormID          = 1;
		public const int CtrlID          = 2;
		public const int PermissionName  = 3;
		public const int FormName        = 4;
		public const int CtrlName        = 5;
		public const int Memo            = 6;
		public const int Enabled         = 7;
		public const int WriteCtrl       = 8;
	}

	/// <summary>
	/// Column positions in the GetPmsHead result and in NewRow's row; UpdatePms reads its input row
	/// through these.
	/// </summary>
	public class PmsHeadColIndex
	{
		public const int PermissionID    = 0;
		public const int PermissionName  = 1;
		public const int FormID          = 2;
		public const int FormName        = 3;
		public const int Enabled         = 4;
	}

	/// <summary>
	/// 権限データのアクセスを行うオブジェクトです。
	/// </summary>
	public class Permission : DBBase
	{
		#region 権限取得
		/// <summary>
		/// 権限詳細情報を取得します。
		/// </summary>
		/// <param name="userNo">ユーザーＮｏ</param>
		/// <param name="formID">画面ＩＤ</param>
		public DataTable GetPmsDetail(int userNo, string formID)
		{
			// The permission ID is taken from the users row with the given user number via a
			// subquery, while the form ID is bound as a parameter, with null sent as an empty
			// string.
			SqlCommand cmd = new SqlCommand();
			cmd.CommandText =   string.Empty +
								"SELECT permission_id, form_id, ctrl_id, permission_name\n" +
								"      ,form_name, ctrl_name, memo, enabled, write_ctrl\n" +
								"FROM permission\n" +
								"WHERE permission_id in (select permission_id from users where user_no = " + userNo + ")\n" +
								"  AND form_id = @FormID\n"
								;
			cmd.Parameters.Add("@FormID", SqlDbType.VarChar);
			cmd.Parameters["@FormID"].Value = formID ?? string.Empty;
			return GetDataTable(cmd);
		}

		public DataTable GetPmsID()
		{
			SqlCommand cmd = new SqlCommand();
			// Grouping by ID with max yields exactly one name per permission ID, whatever the
			// names on its individual rows.
			cmd.CommandText =   string.Empty +
								"SELECT permission_id, max(permission_name) as permission_name\n" +
								"FROM permission\n" +
								"GROUP BY permission_id\n"
								;

			DataTable dt = GetDataTable(cmd);

			return dt;
		}

		public DataTable GetPmsHead(int pmsID)
		{
			SqlCommand cmd = new SqlCommand();
			// Grouping by ID and form gives one row per form. The lowest enabled value among that
			// form's rows becomes the form's value, so a form with controls at 1 and 2 reports 1.
			cmd.CommandText =   string.Empty +
								"SELECT permission_id, max(permission_name) as permission_name, max(form_id) as form_id, max(form_name) as form_name\n" +
								"      ,CAST(min(enabled) as INT) as enabled\n" +
								"FROM permission\n" +
								"WHERE permission_id = " + pmsID + "\n" +
								"GROUP BY permission_id, form_id\n" +
								"ORDER BY permission_id, form_id\n"
								;
			DataTable dt = GetDataTable(cmd);

			return dt;
		}

		public DataRow NewRow()
		{
			DataTable tmpTable = new DataTable();
			tmpTable.Columns.Add("PermissionID", typeof(Int16));
			tmpTable.Columns.Add("PermissionName", typeof(string));
			tmpTable.Columns.Add("FormID", typeof(string));
			tmpTable.Columns.Add("FormName", typeof(string));
			tmpTable.Columns.Add("Enabled", typeof(Int16));

			return tmpTable.NewRow();
		}

		public void UpdatePms(DataRow row)
		{
			SqlTransaction trans = null;
			SqlConnection conn = OpenConnection();

			SqlCommand cmd = new SqlCommand();
			try
			{
				trans = conn.BeginTransaction(IsolationLevel.ReadUncommitted);

				cmd.CommandText = "UPDATE permission\n";
				// When a head row's Enabled is 1, each row of the form is set to 1 where
				// write_ctrl is '1' and to 2 otherwise; any other value is written unchanged to
				// all rows of the form.
				if (int.Parse(row[PmsHeadColIndex.Enabled].ToString()) == 1) {
					cmd.CommandText += "SET enabled = CASE write_ctrl WHEN '1' THEN 1 ELSE 2 END\n";
				} else {
					cmd.CommandText += "SET enabled = @Enabled\n";
				}
				cmd.CommandText += "   ,permission_name = @PermissionName\n";
				cmd.CommandText += "WHERE permission_id = @PermissionID";
				cmd.CommandText += "  AND form_id = @FormID";

				cmd.Connection = conn;
				cmd.Transaction = trans;

				cmd.Parameters.Add("@Enabled", SqlDbType.SmallInt);
				cmd.Parameters.Add("@PermissionName", SqlDbType.VarChar);
				cmd.Parameters.Add("@PermissionID", SqlDbType.SmallInt);
				cmd.Parameters.Add("@FormID", SqlDbType.VarChar);

				cmd.Parameters["@Enabled"].Value = row[PmsHeadColIndex.Enabled];
				cmd.Parameters["@PermissionName"].Value = row[PmsHeadColIndex.PermissionName];
				cmd.Parameters["@PermissionID"].Value = row[PmsHeadColIndex.PermissionID];
				cmd.Parameters["@FormID"].Value = row[PmsHeadColIndex.FormID];

				// Zero rows affected means nothing matched the ID and form; the throw reaches the
				// catch, which rolls back and rethrows.
				if (cmd.ExecuteNonQuery() == 0)
				{
					throw new BugDBException(ErrorCode.UpdateUser);
				}
				trans.Commit();
			}
			catch (Exception ex)
			{
				if (trans != null)
				{
					trans.Rollback();
				}
				throw ex;
			}
			finally
			{
				CloseConnection();
			}
		}

        #endregion
	}
}
