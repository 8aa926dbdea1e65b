/*
 * Reads and writes the project table, where one project is stored as several rows that share a
 * project_id and a name: one row for each member user, plus a row whose user_no is -1 that stands
 * for the project itself. Each public write either opens its own connection and transaction
 * through DBBase, or takes the caller's transaction and connection so it can be combined with
 * other table classes. The self-managed writes commit on success, and on any exception they roll
 * back and rethrow. The -1 row, written by the DataRow overloads of AddProject, is the template
 * that UpdateUserInProject copies the name from when it re-adds member rows.
 */
using System;
using System.Data;
using System.Data.SqlClient;

namespace JalveRel.BugDBObjects
{
	/// <summary>
	/// プロジェクトテーブルのアクセスクラス。
	/// </summary>
	public class Project : DBBase
	{
		/// <summary>
		/// プロジェクト情報の検索
		/// </summary>
		/// <returns>プロジェクト情報</returns>
		public DataTable GetProjectList() 
		{
			// DISTINCT collapses the per-user rows of a project into one line; this relies on
			// AddProject and UpdateProject writing the same name to every row of a project_id.
			SqlCommand selectSQL = new SqlCommand();

			selectSQL.CommandText = "SELECT DISTINCT project_id, project_name FROM project\n";
			selectSQL.CommandText += "ORDER BY project_name\n";

			DataTable resultList = GetDataTable(selectSQL);
			return resultList;
		}

		/// <summary>
		/// ユーザNo条件でプロジェクト情報の検索
		/// </summary>
		/// <param name="userNo">対象ユーザNo</param>
		/// <returns>プロジェクト情報</returns>
		public DataTable GetProjectListByUser(int userNo) 
		{
			SqlCommand selectSQL = new SqlCommand();

			selectSQL.CommandText = "SELECT DISTINCT project_id, project_name FROM project\n";
			// Only projects that have a row for this user are returned; the -1 project row matches
			// only when userNo is -1.
			selectSQL.CommandText += "WHERE user_no = " + userNo + "\n";
			selectSQL.CommandText += "ORDER BY project_name\n";

			DataTable resultList = GetDataTable(selectSQL);
			return resultList;
		}

		/// <summary>
		/// プロジェクト情報の一覧（特定の行を先頭）取得
		/// </summary>
		/// <param name="projectID">先頭にするプロジェクトID</param>
		/// <returns>プロジェクト情報</returns>
		public DataTable GetProjectList(int projectID) 
		{
			// The tmax and tmin subqueries each yield exactly one row, so joining them does not
			// multiply the project rows; they only let each row be flagged as holding the highest
			// or lowest project_id.
			SqlCommand selectSQL = new SqlCommand();

			selectSQL.CommandText = "SELECT DISTINCT a.project_id, a.project_name\n";
			selectSQL.CommandText += ",CASE WHEN a.project_id = tmax.project_id THEN 1 ELSE 0 END AS max_flg\n";
			selectSQL.CommandText += ",CASE WHEN a.project_id = tmin.project_id THEN 1 ELSE 0 END AS min_flg\n";
			selectSQL.CommandText += ",CASE WHEN a.project_id = " + projectID + " THEN 1 ELSE 0 END AS target_flg\n";
			selectSQL.CommandText += "FROM project a\n";
			selectSQL.CommandText += ",(SELECT MAX(project_id) AS project_id FROM project) tmax \n";
			selectSQL.CommandText += ",(SELECT MIN(project_id) AS project_id FROM project) tmin \n";
			// The first sort key is picked by projectID: -1 sorts by min_flg, 0 by max_flg, and
			// any other value by target_flg. Each is a 0/1 value, and project_name breaks ties;
			// for example, projectID 0 orders rows by whether they hold the highest project_id.
			if(projectID == -1){
				selectSQL.CommandText += "ORDER BY min_flg";
			}else if(projectID == 0){
				selectSQL.CommandText += "ORDER BY max_flg";
			}else{
				selectSQL.CommandText += "ORDER BY target_flg";
			}
			selectSQL.CommandText += ", project_name\n";

			DataTable resultList = GetDataTable(selectSQL);
			return resultList;
		}

		/// <summary>
		/// プロジェクト情報の検索
		/// </summary>
		/// <param name="bAddUnSelected">未選択データの追加フラグ</param>
		/// <returns>プロジェクト情報</returns>
		public DataTable GetProjectList(bool bAddUnSelected) 
		{
			DataTable	resultList = GetProjectList();
			if(bAddUnSelected){
				// The placeholder row with ID -1 exists only in the returned DataTable at index 0;
				// nothing is written to the database.
				DataRow		row = resultList.NewRow();
				row[PrjColIndex.ID] = -1;
				row[PrjColIndex.Name] = "－未選択－";
				resultList.Rows.InsertAt(row, 0);
			}
			return resultList;
		}

		/// <summary>
		/// プロジェクト情報の追加
		/// </summary>
		/// <param name="projectName">プロジェクト名</param>
		/// <param name="userNo">ユーザＮｏ</param>
		public int AddProject(string projectName, int[] userNo) 
		{
			// trans stays null until BeginTransaction succeeds, so the catch rolls back only a
			// transaction that was started, and CloseConnection runs in every case.
			SqlTransaction	trans =null;
			SqlConnection	connection = OpenConnection();
			int			projectID;
			try{
				trans = connection.BeginTransaction(IsolationLevel.ReadUncommitted);

				projectID = AddProject(projectName, userNo, trans, connection);

				trans.Commit();
			} catch(Exception e) {
				if (trans!=null) trans.Rollback();
				throw(e);
			} finally {
				CloseConnection();
			}
			// Reached only when the try succeeded, because any failure rethrows first, so
			// projectID is always assigned here.
			return projectID;
		}

		/// <summary>
		/// プロジェクト情報の追加
		/// </summary>
		/// <param name="projectName">プロジェクト名</param>
		/// <param name="userNo">ユーザＮｏ</param>
		/// <param name="trans">トランザクション</param>
		/// <param name="connection">コネクション</param>
		public int AddProject(string projectName, int[] userNo
			, SqlTransaction trans, SqlConnection connection) 
		{
			SqlCommand	insertSQL = new SqlCommand();
			int			projectID;

			try{
				// The new ID is read inside the same transaction as the inserts, as the highest
				// existing project_id plus one.
				projectID = GetNewProjectID(trans, connection);

				insertSQL.CommandText = "INSERT INTO project(project_id, user_no, project_name)\n";
				insertSQL.CommandText += "VALUES (@ID, @UserNo, @Name)\n";

				insertSQL.Connection = connection;
				insertSQL.Transaction = trans;

				// @ID is sent as SmallInt, so project IDs must fit that type.
				insertSQL.Parameters.Add("@ID", SqlDbType.SmallInt);
				insertSQL.Parameters.Add("@Name", SqlDbType.VarChar);
				insertSQL.Parameters.Add("@UserNo", SqlDbType.Int);

				insertSQL.Parameters["@ID"].Value = projectID;
				insertSQL.Parameters["@Name"].Value = projectName;

				// One row is inserted per user number, all with the same ID and name, by changing
				// only @UserNo between executions. An empty array inserts nothing but still
				// returns the new ID, and a zero row count throws InsertProject, leaving the
				// rollback to the owner of the transaction.
				for(int cnt=0 ; cnt<userNo.Length ; cnt++){
					insertSQL.Parameters["@UserNo"].Value = userNo[cnt];
					if(insertSQL.ExecuteNonQuery() == 0){
						throw new BugDBException(ErrorCode.InsertProject);
					}
				}
			} catch(Exception e) {
				throw(e);
			}
			return projectID;
		}

		/// <summary>
		/// プロジェクト情報の追加（任意の行のプロジェクト情報から行データを追加）
		/// </summary>
		/// <param name="row">プロジェクト情報行</param>
		public int AddProject(DataRow row)
		{
			// Only the row's name column is used; user number -1 creates the project's own row,
			// which later member rows are copied from.
			int[] userNo = {-1};
			int projectID = AddProject(row[PrjColIndex.Name].ToString(), userNo);
			return projectID;
		}

		/// <summary>
		/// プロジェクト情報の追加（任意の行のプロジェクト情報から行データを追加）
		/// </summary>
		/// <param name="row">プロジェクト情報行</param>
		/// <param name="trans">トランザクション</param>
		/// <param name="connection">コネクション</param>
		public int AddProject(DataRow row, SqlTransaction trans, SqlConnection connection)
		{
			// The insert joins the caller's transaction and is not committed here.
			int[] userNo = {-1};
			int projectID = AddProject(row[PrjColIndex.Name].ToString(), userNo, trans, connection);
			return projectID;
		}

		/// <summary>
		/// 新規プロジェクトIDの取得（前回のプロジェクトIDの最大値＋１）を行う
		/// </summary>
		/// <param name="trans">トランザクション</param>
		/// <param name="connection">コネクション</param>
		/// <returns>新規プロジェクトID</returns>
		private int GetNewProjectID(SqlTransaction trans, SqlConnection connection)
		{
			SqlCommand	selectSQL = new SqlCommand();
			// The CASE turns the null maximum of an empty table into 0, so the first project gets
			// ID 1; with a maximum of 7 the method returns 8.
			selectSQL.CommandText = "SELECT CASE WHEN max(project_id) is null THEN 0 ELSE max(project_id) END FROM project\n";
			selectSQL.Connection = connection;
			selectSQL.Transaction = trans;
			DataTable	lastPrjList = GetDataTable(selectSQL);
			int			newProjectID;
			newProjectID = int.Parse(lastPrjList.Rows[0][0].ToString());
			return newProjectID + 1;
		}

		/// <summary>
		/// プロジェクト情報の更新
		/// </summary>
		/// <param name="projectID">検索条件</param>
		/// <param name="projectName">プロジェクト名</param>
		/// <param name="userNo">ユーザＮｏ</param>
		public void UpdateProject(int projectID, string projectName, int[] userNo)
		{
			// The project keeps its ID, its -1 row and its bugs: it is renamed, then its users are
			// replaced, each step in its own transaction.
			DataRow row = NewRow();
			row[PrjColIndex.ID] = projectID;
			row[PrjColIndex.Name] = projectName;
			UpdateProject(row);
			UpdateUserInProject(projectID, userNo);
		}

		/// <summary>
		/// プロジェクト情報の更新
		/// </summary>
		/// <param name="row">プロジェクト情報行</param>
		public void UpdateProject(DataRow row)
		{
			SqlTransaction	trans =null;
			SqlConnection	connection = OpenConnection();
			SqlCommand		updateSQL = new SqlCommand();
			try{
				trans = connection.BeginTransaction(IsolationLevel.ReadUncommitted);

				updateSQL.CommandText = "UPDATE project\n";
				updateSQL.CommandText += "SET project_name = @Name\n";
				// The WHERE matches on project_id alone, so every member row and the -1 row of the
				// project are renamed together; when no row matches, UpdateProject is thrown and
				// the rename is rolled back.
				updateSQL.CommandText += "WHERE project_id = @ID";

				updateSQL.Connection = connection;
				updateSQL.Transaction = trans;

				updateSQL.Parameters.Add("@Name", SqlDbType.VarChar);
				updateSQL.Parameters.Add("@ID", SqlDbType.SmallInt);

				updateSQL.Parameters["@Name"].Value = row[PrjColIndex.Name];
				updateSQL.Parameters["@ID"].Value = row[PrjColIndex.ID];

				if(updateSQL.ExecuteNonQuery() == 0)
				{
					throw new BugDBException(ErrorCode.UpdateProject);
				}

				trans.Commit();
			} catch(Exception e) {
				if (trans!=null) trans.Rollback();
				throw(e);
			} finally {
				CloseConnection();
			}
		}

		/// <summary>
		/// プロジェクト情報の削除
		/// </summary>
		/// <param name="projectID">検索条件</param>
		public void DeleteProject(int projectID)
		{ 
			SqlTransaction	trans =null;
			SqlConnection	connection = OpenConnection();
			try{
				trans = connection.BeginTransaction(IsolationLevel.ReadUncommitted);

				DeleteProject(projectID, trans, connection);

				trans.Commit();
			} catch(Exception e) {
				if (trans!=null) trans.Rollback();
				throw(e);
			} finally {
				CloseConnection();
			}
		}

		/// <summary>
		/// プロジェクト情報の削除
		/// </summary>
		/// <param name="projectID">検索条件</param>
		/// <param name="trans">トランザクション</param>
		/// <param name="connection">コネクション</param>
		public void DeleteProject(int projectID,
			SqlTransaction trans, SqlConnection connection)
		{
			SqlCommand	deleteSQL = new SqlCommand();

			try{
				// プロジェクトに属する添付ファイル・バグ・プログラム・リリースも削除
				new Attachment().AllDelete(projectID, trans, connection);
				new Bug().AllDelete(projectID, trans, connection);
				new Program().AllDelete(projectID, trans, connection);
				new Release().AllDelete(projectID, trans, connection);
				// The dependent tables are cleared first and the project rows last, all in the
				// given transaction, so the owner of the transaction can roll back the whole
				// deletion; deleting zero project rows throws DeleteProject.
				deleteSQL.CommandText = "DELETE project WHERE project_id = " + projectID;

				deleteSQL.Connection = connection;
				deleteSQL.Transaction = trans;

				if(deleteSQL.ExecuteNonQuery() == 0)
				{
					throw new BugDBException(ErrorCode.DeleteProject);
				}
			} catch(Exception e) {
				throw(e);
			}
		}

		/// <summary>
		/// 指定プロジェクトに参加しているユーザNoリストの取得
		/// </summary>
		/// <param name="projectID">プロジェクトID</param>
		/// <returns>ユーザ情報のデータテーブル</returns>
		public DataTable GetUserListByPrj(int projectID)
		{
			SqlCommand	selectSQL = new SqlCommand();
			// The join keeps only rows whose user_no exists in users, and the result holds user
			// numbers only.
			selectSQL.CommandText = "SELECT usr.user_no\n";
			selectSQL.CommandText += "FROM users usr, project prj\n";
			selectSQL.CommandText += "WHERE prj.project_id = " + projectID + "\n";
			selectSQL.CommandText += "  AND usr.user_no = prj.user_no\n";

			return GetDataTable(selectSQL);
		}

		/// <summary>
		/// 指定プロジェクトに関連するユーザ情報の更新
		/// </summary>
		/// <param name="projectID">プロジェクトID</param>
		/// <param name="usrList">登録するユーザリスト</param>
		public void UpdateUserInProject(int projectID, int[] usrList)
		{
			SqlTransaction	trans =null;
			SqlConnection	connection = OpenConnection();
			SqlCommand		selectSQL = new SqlCommand();
			try{
				trans = connection.BeginTransaction(IsolationLevel.ReadUncommitted);

				// 既存ユーザの削除
				selectSQL.CommandText = "DELETE project\n";
				// Every member row is removed but the -1 row is kept; the row count is not
				// checked, so a project without members is not an error.
				selectSQL.CommandText += "WHERE user_no <> -1\n";
				selectSQL.CommandText += "  AND project_id = " + projectID;

				selectSQL.Connection  = connection;
				selectSQL.Transaction = trans;

				selectSQL.ExecuteNonQuery();

				// 指定ユーザの編入
				selectSQL.CommandText = "INSERT INTO project\n";
				selectSQL.CommandText += "(project_id, user_no, project_name)\n";
				// Each member row is copied from the project's -1 row so it takes the current
				// name. Without that row the SELECT yields nothing, and InsertProject is thrown,
				// which also rolls back the delete.
				selectSQL.CommandText += "SELECT @ProjectID, @UserNo, project_name\n";
				selectSQL.CommandText += "FROM project\n";
				selectSQL.CommandText += "WHERE project_id = @ProjectID\n";
				selectSQL.CommandText += "  AND user_no = -1\n";

				// The command object from the delete is reused; its parameters are added only now,
				// after the delete ran without them.
				selectSQL.Parameters.Add("@ProjectID", SqlDbType.SmallInt);
				selectSQL.Parameters.Add("@UserNo", SqlDbType.Int);

				for(int cnt = 0 ; cnt < usrList.Length ; cnt++)
				{
					// Entries of -1 are skipped because the delete kept the existing -1 row.
					if(usrList[cnt] != -1){
						selectSQL.Parameters["@ProjectID"].Value = projectID;
						selectSQL.Parameters["@UserNo"].Value = usrList[cnt];
						if(selectSQL.ExecuteNonQuery() == 0)
						{
							throw new BugDBException(ErrorCode.InsertProject);
						}
					}
				}
				trans.Commit();
			} catch(Exception e) {
				if (trans!=null) trans.Rollback();
				throw(e);
			} finally {
				CloseConnection();
			}
		}

		/// <summary>
		/// プロジェクト情報の行データの取得（初期値設定時に使用）
		/// </summary>
		public DataRow NewRow()
		{
			// The row comes from a throwaway table and is never added to it; its Int16 ID matches
			// the SmallInt used for project_id in the SQL.
			DataTable	dt = new DataTable();
			dt.Columns.Add("ID", System.Type.GetType("System.Int16"));
			dt.Columns.Add("Name", System.Type.GetType("System.String"));

			return dt.NewRow();
		}
	}
}
