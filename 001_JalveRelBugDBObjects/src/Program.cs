/*
 * Manages the program table, whose rows belong to a project and are keyed by project ID and
 * program ID. The read methods return a project's programs, optionally with a placeholder row or
 * with one chosen row ordered last. AddProgram validates a row, assigns the next program ID for
 * the project and inserts it. The one-argument form wraps the three-argument one in its own
 * transaction, while the latter and AllDelete run on a caller's connection and transaction.
 * UpdateProgram and DeleteProgram open their own transaction and throw a BugDBException when no
 * row is affected.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Text;

namespace JalveRel.BugDBObjects 
{
	/// <summary>
	/// Column positions in GetProgramList results and in NewRow's row; the add, update and
	/// validation code read rows through them.
	/// </summary>
	public class PrgColIndex
	{
		public const int ProjectID	= 0;
		public const int ID	 		= 1;
		public const int Name  = 2;
		public const int Memo      = 3;
	}

	public class Program : DBBase
	{
		#region 取得処理

		//プログラムリスト
		public DataTable GetProgramList(int projectID)
		{
			SqlCommand cmd = new SqlCommand();
			cmd.CommandText  = "SELECT project_id, program_id, program_name, memo\n";
			cmd.CommandText += "FROM program\n";
			cmd.CommandText += "WHERE project_id = " + projectID + "\n";
			cmd.CommandText += "ORDER BY program_name\n";
			DataTable dt = GetDataTable(cmd);

			return dt;
		}

		/// <summary>
		/// プログラムリストを取得。
		/// プログラムIDが0の場合は、最大行を末尾に並べる。
		/// プログラムIDが-1の場合は、最小行を末尾に並べる。
		/// それ以外の場合は、指定されたプログラムIDの行を末尾に並べる。
		/// </summary>
		/// <param name="projectID"></param>
		/// <param name="programID"></param>
		public DataTable GetProgramList(int projectID, int programID)
		{
			// Each flag is 1 only for its matching row, and ascending order puts flag-0 rows
			// first, so the flagged row ends last and the rest stay in name order. For example,
			// programID 0 with IDs 1, 2 and 3 puts ID 3 last; an ID matching no row leaves plain
			// name order.
			SqlCommand cmd = new SqlCommand();
			cmd.CommandText  = "SELECT a.project_id, a.program_id, a.program_name, a.memo\n";
			cmd.CommandText += ",CASE WHEN a.program_id = tmax.program_id THEN 1 ELSE 0 END AS max_flg\n";
			cmd.CommandText += ",CASE WHEN a.program_id = tmin.program_id THEN 1 ELSE 0 END AS min_flg\n";
			cmd.CommandText += ",CASE WHEN a.program_id = " + programID + " THEN 1 ELSE 0 END AS target_flg\n";
			cmd.CommandText += "FROM program a\n";
			cmd.CommandText += ",(SELECT MAX(program_id) AS program_id FROM program WHERE project_id = " + projectID + ") tmax \n";
			cmd.CommandText += ",(SELECT MIN(program_id) AS program_id FROM program WHERE project_id = " + projectID + ") tmin \n";
			cmd.CommandText += "WHERE a.project_id = " + projectID + "\n";
			if (programID == -1)
			{
				cmd.CommandText += "ORDER BY min_flg";
			}
			else if (programID == 0)
			{
				cmd.CommandText += "ORDER BY max_flg";
			}
			else
			{
				cmd.CommandText += "ORDER BY target_flg";
			}
			cmd.CommandText += ", program_name\n";
			DataTable dt = GetDataTable(cmd);

			return dt;
		}

		//プログラムリスト
		public DataTable GetProgramList(int projectID, bool bAddUnSelected)
		{
			// The placeholder takes the requested project ID and program ID -1, and is inserted at
			// position 0.
			DataTable dt = GetProgramList(projectID);

			if (bAddUnSelected)
			{
				DataRow newRow = dt.NewRow();
				newRow[PrgColIndex.ProjectID] = projectID;
				newRow[PrgColIndex.ID] = -1;
				newRow[PrgColIndex.Name] = "－未入力－";
				newRow[PrgColIndex.Memo] = "－未入力－";
				dt.Rows.InsertAt(newRow, 0);
			}

			return dt;
		}

		/// <summary>
		/// Commits only if validation, ID assignment and the insert all succeed; any exception
		/// triggers a rollback and is rethrown, and the connection is closed either way.
		/// </summary>
		public int AddProgram(DataRow row)
		{
			SqlTransaction trans = null;
			SqlConnection conn = OpenConnection();
			int addID;

			try
			{
				trans = conn.BeginTransaction(IsolationLevel.ReadUncommitted);
				addID = AddProgram(row,trans,conn);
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
			return addID;
		}

		public int AddProgram(DataRow row,SqlTransaction trans,SqlConnection connection)
		{
			SqlCommand cmd = new SqlCommand();

			//バリデーションチェック
			ValidationData(row);

			// The next ID is read through the caller's connection and transaction, the same ones
			// the insert then uses.
			int addID = GetNewProgramID(int.Parse(row[PrgColIndex.ProjectID].ToString()), trans, connection);

			try
			{
				cmd.CommandText = "INSERT INTO program(project_id ,program_id, program_name, memo)\n";
				cmd.CommandText += "VALUES (@ProjectID ,@ID ,@Name ,@Memo)\n";
				cmd.Connection = connection;
				cmd.Transaction = trans;

				cmd.Parameters.Add("@ProjectID",SqlDbType.SmallInt);
				cmd.Parameters.Add("@ID",SqlDbType.Int);
				cmd.Parameters.Add("@Name",SqlDbType.VarChar);
				cmd.Parameters.Add("@Memo",SqlDbType.VarChar);

				cmd.Parameters["@ProjectID"].Value	= row[PrgColIndex.ProjectID];
				cmd.Parameters["@ID"].Value			= addID;
				cmd.Parameters["@Name"].Value		= row[PrgColIndex.Name];
				cmd.Parameters["@Memo"].Value		= row[PrgColIndex.Memo];

				if (cmd.ExecuteNonQuery() == 0)
				{
					throw new BugDBException(ErrorCode.InsertProgram);
				}
			}
			catch (Exception ex)
			{
				throw ex;
			}

			return addID;
		}

		
		private int GetNewProgramID(int projectID, SqlTransaction trans, SqlConnection connection)
		{
			SqlCommand cmd = new SqlCommand();

			// A project with no programs yields 0, so its first program gets ID 1; with existing
			// IDs 1, 2 and 5, the next ID is 6.
			cmd.CommandText = "SELECT CASE WHEN max(program_id) is null THEN 0 ELSE max(program_id) END FROM program WHERE project_id = " + projectID;

			//接続オブジェクト
			cmd.Connection = connection;

			//トランザクション
			cmd.Transaction = trans;

			DataTable dt = GetDataTable(cmd);

			DataRow row = dt.Rows[0];
			int maxID = int.Parse(row[0].ToString());

			return maxID + 1;
		}


		public void UpdateProgram(DataRow row)
		{
			SqlTransaction trans = null;
			SqlConnection conn = OpenConnection();
			SqlCommand cmd = new SqlCommand();

			try
			{
				//バリデーションチェック
				ValidationData(row);

				// Validation runs before the transaction begins, so a rejected row throws while
				// trans is still null and the catch has nothing to roll back.
				trans = conn.BeginTransaction(IsolationLevel.ReadUncommitted);

				cmd.CommandText = "UPDATE program\n";
				cmd.CommandText += "SET program_name = @Name\n";
				cmd.CommandText += "   ,memo = @Memo\n";
				cmd.CommandText += "WHERE project_id = @ProjectID\n";
				cmd.CommandText += "  AND program_id = @ID";

				cmd.Connection = conn;
				cmd.Transaction = trans;

				cmd.Parameters.Add("@ProjectID",SqlDbType.SmallInt);
				cmd.Parameters.Add("@ID",SqlDbType.Int);
				cmd.Parameters.Add("@Name",SqlDbType.VarChar);
				cmd.Parameters.Add("@Memo",SqlDbType.VarChar);

				cmd.Parameters["@ProjectID"].Value	= row[PrgColIndex.ProjectID];
				cmd.Parameters["@ID"].Value			= row[PrgColIndex.ID];
				cmd.Parameters["@Name"].Value		= row[PrgColIndex.Name];
				cmd.Parameters["@Memo"].Value		= row[PrgColIndex.Memo];

				// Zero rows affected means no program has that project ID and program ID.
				if (cmd.ExecuteNonQuery() == 0)
				{
					throw new BugDBException(ErrorCode.UpdateProgram);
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

		public void DeleteProgram(int projectID, int programID)
		{
			SqlTransaction trans = null;
			SqlConnection conn = OpenConnection();
			SqlCommand cmd = new SqlCommand();

			try
			{
				trans = conn.BeginTransaction(IsolationLevel.ReadUncommitted);

				cmd.CommandText = "DELETE program\n";
				cmd.CommandText += "WHERE project_id = @ProjectID\n";
				cmd.CommandText += "  AND program_id = @ID";

				cmd.Connection = conn;
				cmd.Transaction = trans;

				cmd.Parameters.Add("@ProjectID",SqlDbType.SmallInt);
				cmd.Parameters.Add("@ID",SqlDbType.Int);

				cmd.Parameters["@ProjectID"].Value	= projectID;
				cmd.Parameters["@ID"].Value			= programID;

				// A delete that matches nothing throws DeleteProgram, which the catch rolls back
				// and rethrows.
				if (cmd.ExecuteNonQuery() == 0)
				{
					throw new BugDBException(ErrorCode.DeleteProgram);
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


		/// <summary>
		/// Removes every program of the project without checking the count, so an empty project
		/// succeeds. It neither commits nor closes the connection; that is left to the caller.
		/// </summary>
		public void AllDelete(int projectID, SqlTransaction trans, SqlConnection connection)
		{
			SqlCommand cmd = new SqlCommand();

			try
			{
				cmd.CommandText = "DELETE program WHERE project_id = " + projectID + "\n";

				//接続オブジェクト
				cmd.Connection = connection;

				//トランザクション
				cmd.Transaction = trans;

				cmd.ExecuteNonQuery();
			}
			catch (Exception ex)
			{
				throw ex;
			}
		}


		/// <summary>
		/// Builds a detached row in PrgColIndex order, for use as input to AddProgram or
		/// UpdateProgram; it belongs to a throwaway table, not to any query result.
		/// </summary>
		public DataRow NewRow()
		{
			DataTable tmpTable = new DataTable();
			tmpTable.Columns.Add("ProjectID",typeof(Int16));
			tmpTable.Columns.Add("ID",typeof(Int32));
			tmpTable.Columns.Add("Name",typeof(string));
			tmpTable.Columns.Add("Memo",typeof(string));

			return tmpTable.NewRow();
		}

		#endregion


		#region 補完取得

		//DBデータを取得
		public int GetProgramIDByName(int projectID, string programName, SqlTransaction trans, SqlConnection connection)
		{
			// Matches the name within one project only; returns -1 when none matches, and the
			// first row's ID when several do.
			SqlCommand cmd = new SqlCommand();
			cmd.CommandText = "SELECT program_id\n";
			cmd.CommandText += "FROM program\n";
			cmd.CommandText += "WHERE project_id = " + projectID + "\n";
			cmd.CommandText += "  AND program_name = @ProgramName\n";
			cmd.Parameters.Add("@ProgramName", SqlDbType.VarChar);
			cmd.Parameters["@ProgramName"].Value = programName ?? string.Empty;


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

		#region バリデーション処理

		/// <summary>
		/// An empty or DBNull name fails first. Byte lengths are then counted in code page 932
		/// (Shift_JIS), where a full-width Japanese character takes 2 bytes, so 16 such characters
		/// fill the 32-byte name limit.
		/// </summary>
		private void ValidationData(DataRow row)
		{
			//プログラム名必須チェック
			if (row[PrgColIndex.Name].ToString() == "")
			{
				throw new BugDBException(ErrorCode.NonePrgName);
			}

			Encoding enc = Encoding.GetEncoding(932);
			string OrgStr;

			//プログラム名バリデーション
			OrgStr = row[PrgColIndex.Name].ToString();
			if (enc.GetByteCount(OrgStr) > 32) 
			{
				throw new BugDBException(ErrorCode.OverPrgName);
			}

			//プログラム説明バリデーション
			OrgStr = row[PrgColIndex.Memo].ToString();
			// The memo may be empty, and a DBNull memo counts as 0 bytes; only lengths over 256
			// bytes are rejected.
			if (enc.GetByteCount(OrgStr) > 256) 
			{
				throw new BugDBException(ErrorCode.OverPrgMemo);
			}
		}
		#endregion
	}

}
