/*
 * Reads and writes user records for the issue-tracking database: the users table, the project rows
 * that link a user number to a project, and a permission lookup. Queries go through the inherited
 * GetDataTable. The write methods that take no transaction open a connection from the base class,
 * run their statements in one transaction, commit, roll back on any exception and close the
 * connection in finally. Rows are read by UsrColIndex positions, and NewRow builds a row whose
 * columns follow the same order as the SELECT lists here. New users get a number from GetNewUserNo
 * and, when no ID is given, an ID from GetNewUserID, both inside the caller's transaction;
 * passwords are stored only as the salted hash from HashPassword.
 */
namespace JalveRel.BugDBObjects
{
	using System;
	using System.Data;
	using System.Data.SqlClient;
	using System.Security.Cryptography;
	using System.Text;

	// ---------------------------------------------------------------------------- 
	// <summary>
	//		問題票管理システム ユーザクラス
	// </summary>
	// ----------------------------------------------------------------------------
	public class User : DBBase
	{
		// ユーザリストの取得
		//   ユーザの一覧を取得する。
		//   取得したユーザの機能名と関わっているプロジェクト情報も取得する。
		//   bAddUnSelected 未選択行の有り無し
		public DataTable GetUserList(int projectID, bool bAddUnSelected)
		{
			SqlCommand sqlComm = new SqlCommand();
			// The inner join on project keeps only users linked to projectID, one row per matching
			// project row. The permission subquery groups by permission_id and takes
			// max(permission_name), so a permission with several name rows still gives one row per
			// user. The left join keeps users whose permission_id has no match, with a null
			// permission_name.
			sqlComm.CommandText = "SELECT usr.user_no, usr.user_id, usr.password, usr.user_name\n"
								+ "      ,usr.permission_id, usr.page_size, usr.new_window, usr.project_id\n"
				                + "      ,pms.permission_name, usr.buglist_items\n"
								+ "FROM users usr\n"
								+ "JOIN project prj ON (usr.user_no = prj.user_no)\n"
				                + "LEFT OUTER JOIN (select permission_id, max(permission_name) as permission_name from permission group by permission_id) pms ON (usr.permission_id = pms.permission_id)\n";
			sqlComm.CommandText += "WHERE prj.project_id = " + projectID + "\n";
			sqlComm.CommandText += "ORDER BY usr.user_no\n";
			DataTable rDataTable = GetDataTable(sqlComm);
			
			// 未選択行の追加
			if (bAddUnSelected)
			{
				// The extra row has user number -1 and permission 0, and the columns not set stay
				// null; it goes in at position 0, ahead of the rows sorted by user_no, and is only
				// added to the returned table.
				DataRow row = rDataTable.NewRow();
				row[UsrColIndex.No] = -1;
				row[UsrColIndex.ID] = "";
				row[UsrColIndex.Pass] = "";
				row[UsrColIndex.Name] = "－未入力－";
				row[UsrColIndex.PermissionID] = 0;
				rDataTable.Rows.InsertAt(row, 0);
			}
			return rDataTable;
		}
		
		// ユーザリストの取得
		// ユーザの一覧を取得する。
		// 取得したユーザの機能名と関わっているプロジェクト情報も取得する。
		public DataTable GetUserList()
		{
			SqlCommand sqlComm = new SqlCommand();
			// Same columns as the project-filtered overload but without the project join, so users
			// with no project links appear as well.
			sqlComm.CommandText = "SELECT usr.user_no, usr.user_id, usr.password, usr.user_name\n"
				+ "      ,usr.permission_id, usr.page_size, usr.new_window, usr.project_id\n"
				+ "      ,pms.permission_name, usr.buglist_items\n"
				+ "FROM users usr\n"
				+ "LEFT OUTER JOIN (select permission_id, max(permission_name) as permission_name from permission group by permission_id) pms ON (usr.permission_id = pms.permission_id)\n";
			sqlComm.CommandText += "ORDER BY user_no\n";
			DataTable rDataTable = GetDataTable(sqlComm);
			return rDataTable;
		}
		
		// ユーザーの追加
		//   ユーザを追加する。
		//   プライマリーキーがぶつからないようにする。
		//   ユーザＩＤが入力されなかった場合は、ユーザＩＤを加工する。
		//   トランザクションも行う。
		public void AddUser(DataRow row)
		{
			// sqlTran stays null if BeginTransaction fails, which is why Rollback is guarded; the
			// connection is closed in finally whether the insert commits or rolls back.
			SqlTransaction sqlTran = null;
			SqlConnection sqlConnect = OpenConnection();

			try
			{
				sqlTran = sqlConnect.BeginTransaction(System.Data.IsolationLevel.ReadUncommitted);
				//{ 更新処理
				AddUser(row, sqlTran, sqlConnect);
				//} 更新処理

				sqlTran.Commit();
			}
			catch(Exception e)
			{
				if(sqlTran != null)
				{
					sqlTran.Rollback();
				}
				throw e;
			}
			finally
			{
				base.CloseConnection();
			}
		}
		//   同一トランザクションで呼ばれる場合もあるので、Overloadでトランザクションを渡す。
		public int AddUser(DataRow row, SqlTransaction trans, SqlConnection connection)
		{
			// 値のセット
			SqlCommand sqlComm = new SqlCommand();
			// The number is read before the ID and the insert, inside the caller's transaction, so
			// it reflects the maximum seen by that transaction.
			int userNo = this.GetNewUserNo(trans, connection);
			// An empty ID is replaced in the caller's row with a generated UserNNNN value, so the
			// caller sees the chosen ID after the call. Validation runs after this, so a generated
			// ID always passes the empty check.
			if (row[UsrColIndex.ID].ToString() == "")
			{
				row[UsrColIndex.ID] = this.GetNewUserID(trans, connection);
			}
			else
			{
				row[UsrColIndex.ID] = row[UsrColIndex.ID].ToString();
			}
			// データチェック
			this.ValidationData(row);

			// 列の追加
			try
			{
				// project_id is not written here; project links are written separately by
				// UpdateUserInProject.
				sqlComm.CommandText = "INSERT INTO users(user_no, user_id, password, permission_id, user_name, page_size, new_window, buglist_items)\n";
				sqlComm.CommandText += "VALUES (@No, @ID, @Pass, @PermissionID, @Name, @PageSize, @NewWindow, @BugListItems)\n";
				sqlComm.Connection  = connection;
				sqlComm.Transaction = trans;

				sqlComm.Parameters.Add("@No", SqlDbType.Int);
				sqlComm.Parameters.Add("@ID", SqlDbType.VarChar);
				sqlComm.Parameters.Add("@Pass", SqlDbType.VarChar);
				sqlComm.Parameters.Add("@Name", SqlDbType.VarChar);
				sqlComm.Parameters.Add("@PermissionID", SqlDbType.SmallInt);
				sqlComm.Parameters.Add("@PageSize", SqlDbType.SmallInt);
				sqlComm.Parameters.Add("@NewWindow", SqlDbType.Char);
				sqlComm.Parameters.Add("@BugListItems", SqlDbType.VarChar);

				sqlComm.Parameters["@No"].Value = userNo;
				sqlComm.Parameters["@ID"].Value = row[UsrColIndex.ID];
				// Passing null to HashPassword draws a fresh random salt, so two users with the
				// same password get different stored strings. The length checks in ValidationData
				// apply to the plain password, before this hashing.
				sqlComm.Parameters["@Pass"].Value = HashPassword(row[UsrColIndex.Pass].ToString(), null);
				sqlComm.Parameters["@Name"].Value = row[UsrColIndex.Name];
				sqlComm.Parameters["@PermissionID"].Value = row[UsrColIndex.PermissionID];
				sqlComm.Parameters["@PageSize"].Value = row[UsrColIndex.PageSize];
				sqlComm.Parameters["@NewWindow"].Value = row[UsrColIndex.NewWindow];
				sqlComm.Parameters["@BugListItems"].Value = row[UsrColIndex.BugListItems];

				// Zero affected rows becomes an InsertUser error; any exception goes up to the
				// caller, whose transaction decides whether to roll back.
				if(sqlComm.ExecuteNonQuery() == 0)
				{
					throw new BugDBException(ErrorCode.InsertUser);
				}
			}
			catch(Exception e)
			{
				throw e;
			}
			return userNo;
		}
		
		// 新しいユーザ番号を取得
		//   使っていない番号で一番若い番号を使う。
		private int GetNewUserNo(SqlTransaction trans, SqlConnection connection)
		{
			// Returns the current largest user_no plus one, with an empty table counting as 0.
			// Gaps are not reused: existing numbers 1, 2 and 5 give 6, and no users give 1.
			SqlCommand sqlComm = new SqlCommand();

			// 新規ユーザ番号取得
			sqlComm.CommandText = "SELECT CASE WHEN max(user_no) is null THEN 0 ELSE max(user_no) END FROM users\n";
			sqlComm.Connection  = connection;
			sqlComm.Transaction = trans;
			DataTable dt = GetDataTable(sqlComm);
			DataRow   row = dt.Rows[0];
			int       newUserNo = int.Parse(row[0].ToString());
			return newUserNo + 1;
		}
		
		// 新しいユーザIDを取得
		//   使っていない番号で一番若い番号のUserIDを取得。
		private string GetNewUserID(SqlTransaction trans, SqlConnection connection)
		{
			SqlCommand sqlComm = new SqlCommand();
			// Fetches only IDs of exactly eight characters made of User followed by four digits,
			// sorted; the fixed width makes text order match numeric order.
			sqlComm.CommandText = "SELECT user_id\n";
			sqlComm.CommandText += "FROM users\n";
			sqlComm.CommandText += "WHERE SUBSTRING(user_id,1,4) = 'User'\n";
			sqlComm.CommandText += "  AND SUBSTRING(user_id,5,1) BETWEEN '0' AND '9'\n";
			sqlComm.CommandText += "  AND SUBSTRING(user_id,6,1) BETWEEN '0' AND '9'\n";
			sqlComm.CommandText += "  AND SUBSTRING(user_id,7,1) BETWEEN '0' AND '9'\n";
			sqlComm.CommandText += "  AND SUBSTRING(user_id,8,1) BETWEEN '0' AND '9'\n";
			sqlComm.CommandText += "  AND LEN(user_id) = 8\n";
			sqlComm.CommandText += "ORDER BY user_id\n";
			sqlComm.Connection  = connection;
			sqlComm.Transaction = trans;
			DataTable dt = GetDataTable(sqlComm);
			// Walks the sorted IDs counting up from 1 and stops at the first number that does not
			// match. For example, User0001, User0002 and User0004 give iCnt 3 and the result
			// User0003; no matching IDs give User0001; User0001 to User0003 with no gap give
			// User0004; and a first ID of User0000 stops at once with User0001.
			int iCnt = 1;
			for (int i = 0; i < dt.Rows.Count; i++)
			{
				int iID = int.Parse(dt.Rows[i][0].ToString().Substring(4));
				if (iID != iCnt)
				{
					break;
				}
				iCnt++;
			}
			return "User" + iCnt.ToString("d4");
		}
		
		// ユーザの更新
		//   ユーザを更新する。
		//   トランザクションも行う。
		public void UpdateUser(DataRow row)
		{
			// Validation runs before the transaction begins, so an invalid row throws before any
			// statement is sent.
			SqlTransaction  sqlTran    = null;
			SqlConnection   sqlConnect = base.OpenConnection();
			SqlCommand      sqlComm    = new SqlCommand();
			// データチェック
			this.ValidationData(row);

			try
			{
				sqlTran = sqlConnect.BeginTransaction(System.Data.IsolationLevel.ReadUncommitted);
				//{ 更新処理
				// 列の更新
				sqlComm.CommandText = "UPDATE users\n";
				sqlComm.CommandText += "SET user_id = @ID\n";
				// Empty optional fields leave their columns out of the SET list, so the stored
				// values are kept. An empty password keeps the existing hash, so a row from
				// GetUserInfo, whose password is blank, can be saved without changing it.
				if (row[UsrColIndex.Pass].ToString() != "")
				{
					sqlComm.CommandText += "   ,password = @Pass\n";
				}
				sqlComm.CommandText += "   ,user_name = @Name\n";
				sqlComm.CommandText += "   ,permission_id = @PermissionID\n";

				if (row[UsrColIndex.PageSize].ToString() != "")
				{
					sqlComm.CommandText += "   ,page_size = @PageSize\n";
				}
				// A non-empty NewWindow also writes project_id, so the two are updated together
				// from the row.
				if (row[UsrColIndex.NewWindow].ToString() != "")
				{
					sqlComm.CommandText += "   ,new_window = @NewWindow\n";
					sqlComm.CommandText += "   ,project_id = @ProjectID\n";
				}
				if (row[UsrColIndex.BugListItems].ToString() != "")
				{
					sqlComm.CommandText += "   ,buglist_items = @BugListItems\n";
				}
				sqlComm.CommandText += "WHERE user_no = @No";
				sqlComm.Connection = sqlConnect;
				sqlComm.Transaction = sqlTran;

				// Every parameter is declared and filled even when its clause was left out of the
				// text; HashPassword is called even for an empty password, and values whose clause
				// is absent are not referenced by the statement.
				sqlComm.Parameters.Add("@No", SqlDbType.Int);
				sqlComm.Parameters.Add("@ID", SqlDbType.VarChar);
				sqlComm.Parameters.Add("@Pass", SqlDbType.VarChar);
				sqlComm.Parameters.Add("@Name", SqlDbType.VarChar);
				sqlComm.Parameters.Add("@PermissionID", SqlDbType.SmallInt);
				sqlComm.Parameters.Add("@PageSize", SqlDbType.SmallInt);
				sqlComm.Parameters.Add("@NewWindow", SqlDbType.Char);
				sqlComm.Parameters.Add("@ProjectID", SqlDbType.SmallInt);
				sqlComm.Parameters.Add("@BugListItems", SqlDbType.VarChar);

				sqlComm.Parameters["@No"].Value = row[UsrColIndex.No];
				sqlComm.Parameters["@ID"].Value = row[UsrColIndex.ID];
				sqlComm.Parameters["@Pass"].Value = HashPassword(row[UsrColIndex.Pass].ToString(), null);
				sqlComm.Parameters["@Name"].Value = row[UsrColIndex.Name];
				sqlComm.Parameters["@PermissionID"].Value = row[UsrColIndex.PermissionID];
				sqlComm.Parameters["@PageSize"].Value = row[UsrColIndex.PageSize];
				sqlComm.Parameters["@NewWindow"].Value = row[UsrColIndex.NewWindow];
				sqlComm.Parameters["@ProjectID"].Value = row[UsrColIndex.ProjectID];
				sqlComm.Parameters["@BugListItems"].Value = row[UsrColIndex.BugListItems];

				// A user_no with no matching row affects zero rows and becomes an UpdateUser
				// error, which rolls the transaction back.
				if(sqlComm.ExecuteNonQuery() == 0)
				{
					throw new BugDBException(ErrorCode.UpdateUser);
				}
				//} 更新処理

				sqlTran.Commit();
			}
			catch(Exception e)
			{
				if(sqlTran != null)
				{
					sqlTran.Rollback();
				}
				throw e;
			}
			finally
			{
				base.CloseConnection();
			}
		}
		
		// ユーザの削除
		//   ユーザを削除する。
		//   トランザクションも行う。
		public void DeleteUser(int userNo)
		{
			SqlTransaction  sqlTran    = null;
			SqlConnection   sqlConnect = base.OpenConnection();
			SqlCommand      sqlComm    = new SqlCommand();

			try
			{
				sqlTran = sqlConnect.BeginTransaction(System.Data.IsolationLevel.ReadUncommitted);
				//{ 更新処理
				// ユーザの削除
				sqlComm.CommandText = "DELETE users\n";
				sqlComm.CommandText += "WHERE user_no = " + userNo + "\n";
				sqlComm.Connection = sqlConnect;
				sqlComm.Transaction = sqlTran;
				// The user row is deleted first; if no row has this number, the DeleteUser error
				// rolls back before the project rows are touched.
				if(sqlComm.ExecuteNonQuery() == 0)
				{
					throw new BugDBException(ErrorCode.DeleteUser);
				}

				// ユーザのプロジェクトの削除
				sqlComm.CommandText = "DELETE project\n";
				// Project links are deleted without checking the count, since a user may have
				// none; both deletes commit together.
				sqlComm.CommandText += "WHERE user_no = " + userNo + "\n";
				sqlComm.Connection = sqlConnect;
				sqlComm.Transaction = sqlTran;
				sqlComm.ExecuteNonQuery();
				//} 更新処理

				sqlTran.Commit();
			}
			catch(Exception e)
			{
				if(sqlTran != null)
				{
					sqlTran.Rollback();
				}
				throw e;
			}
			finally
			{
				base.CloseConnection();
			}
		}
		
		// 新しく追加するユーザ情報用の行を取得
		//   ユーザ情報用のテーブルを作り成し返す。
		public DataRow NewRow()
		{
			// ユーザ情報用の空テーブルを作る
			DataTable table = new DataTable();
			// Columns follow the order of the SELECT lists in GetUserList and GetUserInfo, so rows
			// from any of these sources are read with the same UsrColIndex positions. Each call
			// builds a new table and returns a row not yet added to it.
			table.Columns.Add("No",           System.Type.GetType("System.Int32"));
			table.Columns.Add("ID",           System.Type.GetType("System.String"));
			table.Columns.Add("Pass",         System.Type.GetType("System.String"));
			table.Columns.Add("Name",         System.Type.GetType("System.String"));
			table.Columns.Add("PermissionID", System.Type.GetType("System.Int16"));
			table.Columns.Add("PageSize",     System.Type.GetType("System.Int16"));
			table.Columns.Add("NewWindow",    System.Type.GetType("System.String"));
			table.Columns.Add("ProjectID",    System.Type.GetType("System.Int16"));
			table.Columns.Add("PermissionName", System.Type.GetType("System.String"));
			table.Columns.Add("BugListItems", System.Type.GetType("System.String"));
			return table.NewRow();
		}

		// ユーザ番号をIDから取得
		//   ユーザ情報を表示するとき利用する。
		public int GetUserNoByID(string userID)
		{
			SqlCommand sqlComm = new SqlCommand();
			sqlComm.CommandText = "SELECT user_no\n";
			sqlComm.CommandText += "FROM users\n";
			sqlComm.CommandText += "WHERE user_id = @ID\n";
			sqlComm.Parameters.Add("@ID", SqlDbType.VarChar);
			// A null ID is sent as an empty string; no match returns -1, and several matches
			// return the first row's number.
			sqlComm.Parameters["@ID"].Value = userID == null ? "" : userID;
			DataTable dt = GetDataTable(sqlComm);
			if (dt.Rows.Count == 0)
			{
				return -1;
			}
			return int.Parse(dt.Rows[0][0].ToString());
		}
		
		// ユーザのプロジェクトの更新
		//   ユーザのプロジェクト情報を編集したら呼ばれる。
		//   (1)まず指定されたユーザ情報を削除する。
		//   (2)プロジェクト一覧を回して、未選択(-1)以外を追加する。
		//   (3)トランザクションでは(1)と(2)を一塊にする。
		public void UpdateUserInProject(int userNo, int[] prjList)
		{
			SqlTransaction  sqlTran    = null;
			SqlConnection sqlConnect = base.OpenConnection();
			SqlCommand      sqlComm    = new SqlCommand();

			try
			{
				sqlTran = sqlConnect.BeginTransaction(System.Data.IsolationLevel.ReadUncommitted);
				//{ 更新処理
				sqlComm.CommandText = "Delete project where user_no = " + userNo;
				sqlComm.Connection = sqlConnect;
				sqlComm.Transaction = sqlTran;
				sqlComm.ExecuteNonQuery();

				// Each link copies project_name from that project's row with user_no -1. A project
				// without such a row inserts nothing and raises InsertProject, which also rolls
				// back the delete above.
				sqlComm.CommandText = "INSERT INTO project\n";
				sqlComm.CommandText += "(project_id, user_no, project_name)\n";
				sqlComm.CommandText += "SELECT @ProjectID, @UserNo, project_name\n";
				sqlComm.CommandText += "FROM project\n";
				sqlComm.CommandText += "WHERE project_id = @ProjectID\n";
				sqlComm.CommandText += "  AND user_no = -1\n";
				sqlComm.Parameters.Add("@ProjectID", SqlDbType.SmallInt);
				sqlComm.Parameters.Add("@UserNo", SqlDbType.Int);
				// Parameters are declared once and only their values change on each pass; entries
				// of -1 mean no project was selected and are skipped.
				for(int i = 0; i < prjList.Length; i++)
				{
					if (prjList[i] != -1)
					{
						sqlComm.Parameters["@ProjectID"].Value = prjList[i];
						sqlComm.Parameters["@UserNo"].Value = userNo;
						if(sqlComm.ExecuteNonQuery() == 0)
						{
							throw new BugDBException(ErrorCode.InsertProject);
						}
					}
				}
				//} 更新処理

				sqlTran.Commit();
			}
			catch(Exception e)
			{
				if(sqlTran != null)
				{
					sqlTran.Rollback();
				}
				throw e;
			}
			finally
			{
				base.CloseConnection();
			}
		}
		
		// ユーザのプロジェクトを取得
		//   ユーザに関わっているプロジェクトを取得
		public DataTable GetProjectListByUser(int userNo)
		{
			SqlCommand sqlComm = new SqlCommand();
			// Returns one project_id row per link of this user, as written by UpdateUserInProject;
			// an unknown user gives an empty table.
			sqlComm.CommandText = "SELECT project_id\n";
			sqlComm.CommandText += "FROM project\n";
			sqlComm.CommandText += "WHERE user_no = " + userNo + "\n";
			return GetDataTable(sqlComm);
		}

		// ユーザ情報の取得
		//   ユーザ情報を取得する。
		public DataRow GetUserInfo(int usr_no)
		{
			SqlCommand sqlComm = new SqlCommand();
			// password comes back as an empty string and permission_name as null, so the stored
			// hash is not returned and the row keeps the same column order as NewRow.
			sqlComm.CommandText = "SELECT user_no, user_id, '' as password, user_name, permission_id, page_size, new_window, project_id, null as permission_name, buglist_items\n";
			sqlComm.CommandText += "FROM users\n";
			sqlComm.CommandText += "WHERE user_no = " + usr_no + "\n";
			DataTable rDataTable = GetDataTable(sqlComm);
			// Rows[0] throws when no user has this number.
			return rDataTable.Rows[0];
		}

		// ユーザ番号をユーザ名から取得
		public int GetUserIDByName(string usrName, System.Data.SqlClient.SqlTransaction trans, System.Data.SqlClient.SqlConnection connection)
		{
			// Returns user_no, looked up by user_name. A null name is sent as an empty string, no
			// match gives -1, and duplicate names give the first row returned.
			SqlCommand sqlComm = new SqlCommand();
			sqlComm.CommandText = "SELECT user_no\n";
			sqlComm.CommandText += "FROM users\n";
			sqlComm.CommandText += "WHERE user_name = @Name\n";
			sqlComm.Parameters.Add("@Name", SqlDbType.VarChar);
			sqlComm.Parameters["@Name"].Value = usrName == null ? "" : usrName;
			sqlComm.Connection = connection;
			sqlComm.Transaction = trans;
			DataTable dt = GetDataTable(sqlComm);

			if (dt.Rows.Count == 0)
			{
				return -1;
			}

			return int.Parse(dt.Rows[0][0].ToString());
		}

		// パスワードのハッシュ
		//   ソルト16バイトとPBKDF2(SHA-256)の32バイトをBase64にする。
		//   storedがnullなら新しいソルトを作り、そうでなければstoredのソルトで照合用に計算する。
		internal static string HashPassword(string password, string stored)
		{
			// The result is 48 bytes, 16 of salt followed by 32 from PBKDF2-SHA256 with 10000
			// iterations, encoded as 64 Base64 characters. When stored is given, its first 16
			// decoded bytes become the salt, so the right password reproduces stored exactly and
			// comparing the two strings verifies it.
			byte[] salt = new byte[16];
			if (stored == null)
			{
				new RNGCryptoServiceProvider().GetBytes(salt);
			}
			else
			{
				Array.Copy(Convert.FromBase64String(stored), salt, 16);
			}
			byte[] hash = new byte[48];
			salt.CopyTo(hash, 0);
			new Rfc2898DeriveBytes(password, salt, 10000, HashAlgorithmName.SHA256).GetBytes(32).CopyTo(hash, 16);
			return Convert.ToBase64String(hash);
		}

		private void ValidationData(DataRow row)
		{
			String strValue;
			// Limits are counted in Shift-JIS bytes, where a full-width character takes two bytes.
			// For example, a name of 32 full-width characters is 64 bytes and passes, while 33
			// characters fail.
			Encoding encode = Encoding.GetEncoding(932);	// Shift-JIS
			// ユーザ管理テーブル部分
			// ユーザID
			strValue = row[UsrColIndex.ID].ToString();
			// The ID must be non-empty and at most 32 bytes; every caller here fills in the ID or
			// validates before hashing, so the password check sees plain text.
			if (strValue == "")
			{
				// ユーザIDはnullは許されない
				throw new BugDBException(ErrorCode.NoneUsrID);
			}

			if (encode.GetByteCount(strValue) > 32)
			{
				// ユーザIDは32バイト以内
				throw new BugDBException(ErrorCode.OverUsrID);
			}

			// ユーザネーム
			strValue = row[UsrColIndex.Name].ToString();
			if (encode.GetByteCount(strValue) > 64)
			{
				// ユーザ名は32桁以内
				throw new BugDBException(ErrorCode.OverUsrName);
			}

			// ユーザパスワード
			strValue = row[UsrColIndex.Pass].ToString();
			if (encode.GetByteCount(strValue) > 32)
			{
				// パスワードは32桁以内
				throw new BugDBException(ErrorCode.OverUsrPass);
			}
		}
	}
}
