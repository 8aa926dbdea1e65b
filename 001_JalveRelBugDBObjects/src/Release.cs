/*
 * Reads and writes the release history of a project's programs. RelColIndex gives column positions
 * in the order of GetReleaseList's SELECT, with ProgramName taken from the joined program list;
 * positions 0 to 5 also match NewRow's columns and the values AddRelease reads. GetReleaseList
 * wraps the stored releases in two synthetic boundary rows. AddRelease inserts one row in its own
 * transaction, and AllDelete removes all of a project's releases inside the caller's transaction.
 */
using System;
using System.Data;
using System.Data.SqlClient;

namespace JalveRel.BugDBObjects
{
	/// <summary>
	/// 列位置定義
	/// </summary>
	public class RelColIndex {
		public const int ProjectID			= 0;
		public const int ProgramID			= 1;
		public const int Version			= 2;
		public const int ReleaseDate		= 3;
		public const int Releaser			= 4;
		public const int Comment			= 5;

		/// <summary>
		/// Position 6 exists only in GetReleaseList results, not in rows from NewRow.
		/// </summary>
		public const int ProgramName		= 6;
	}

	/// <summary>
	/// リリーステーブルのアクセスクラス。
	/// </summary>
	public class Release : DBBase
	{
		/// <summary>
		/// リリース情報の検索
		/// </summary>
		/// <param name="projectID">検索条件</param>
		/// <param name="programID">検索条件</param>
		/// <returns>リリース情報</returns>
		public DataTable GetReleaseList(int projectID, int programID) 
		{
			SqlCommand	selectSQL = new SqlCommand();

			selectSQL.CommandText = "SELECT rel.project_id ,rel.program_id ,rel.version ,rel.release_date\n";
			selectSQL.CommandText += "      ,rel.releaser, rel.comment ,prg.program_name\n";
			selectSQL.CommandText += "FROM release rel\n";
			// The program list is unioned with a pseudo-program -1 of this project, named for the
			// whole project, so releases recorded against program_id -1 still get a name; the LEFT
			// JOIN keeps releases that have no matching program.
			selectSQL.CommandText += "LEFT JOIN (SELECT project_id, program_id, program_name FROM program UNION SELECT "
				+ projectID + ", -1, 'プロジェクト全体') prg ON rel.project_id = prg.project_id and rel.program_id = prg.program_id\n";
			selectSQL.CommandText += "WHERE rel.project_id = " + projectID + "\n";
			selectSQL.CommandText += "  AND rel.program_id = " + programID + "\n";
			// Within the requested program, releases come newest first.
			selectSQL.CommandText += "ORDER BY rel.program_id ,rel.release_date DESC\n";

			DataTable	resultList = GetDataTable(selectSQL);

			// 開始時点用と終了時点の行の追加
			DateTime	releaseDate = new DateTime(2001, 1, 1, 0, 0, 1);
			// The start row uses a fixed early date, an empty version and releaser 0, and is
			// appended after the oldest stored release.
			DataRow		row = resultList.NewRow();
			row[RelColIndex.ProjectID] = projectID;
			row[RelColIndex.ProgramID] = programID;
			row[RelColIndex.Version] = "";
			row[RelColIndex.ReleaseDate] = releaseDate;
			row[RelColIndex.Releaser] = 0;
			row[RelColIndex.Comment] = "開始";
			// The program name is copied from the first stored release; with no stored releases
			// the start row has no program name.
			if(resultList.Rows.Count > 0){
				row[RelColIndex.ProgramName] = resultList.Rows[0][RelColIndex.ProgramName];
			}
			resultList.Rows.InsertAt(row, resultList.Rows.Count);

			DataRow		row2 = resultList.NewRow();
			row2[RelColIndex.ProjectID] = projectID;
			row2[RelColIndex.ProgramID] = programID;
			row2[RelColIndex.Version] = "";
			row2[RelColIndex.ReleaseDate] = System.DateTime.Now;
			row2[RelColIndex.Releaser] = 0;
			row2[RelColIndex.Comment] = "終了";
			// Rows.Count is at least 1 here because the start row was already added, so with no
			// stored releases the end row copies the start row's empty name.
			if(resultList.Rows.Count > 0){
				row2[RelColIndex.ProgramName] = resultList.Rows[0][RelColIndex.ProgramName];
			}
			// The end row, dated now, goes to index 0, so the list runs from now through the
			// releases, newest to oldest, down to the start row; with no stored releases only
			// these two rows are returned.
			resultList.Rows.InsertAt(row2, 0);

			return resultList;
		}

		/// <summary>
		/// リリース情報の追加
		/// </summary>
		/// <param name="row">
		/// [0]プロジェクトNo
		/// [1]プログラムNo
		/// [2]バージョン
		/// [3]リリース日
		/// [4]リリース者
		/// [5]コメント
		/// </param>
		public void AddRelease(DataRow row)
		{
			SqlTransaction	trans =null;
			SqlConnection	connection = OpenConnection();
			SqlCommand		insertSQL = new SqlCommand();
			try{
				trans = connection.BeginTransaction(IsolationLevel.ReadUncommitted);

				insertSQL.CommandText = "INSERT INTO release(project_id ,program_id ,version ,release_date ,releaser ,comment)\n";
				insertSQL.CommandText += "VALUES (@ProjectID, @ProgramID, @Version, @ReleaseDate, @Releaser, @Comment)\n";

				insertSQL.Connection = connection;
				insertSQL.Transaction = trans;

				insertSQL.Parameters.Add("@ProjectID", SqlDbType.SmallInt);
				insertSQL.Parameters.Add("@ProgramID", SqlDbType.Int);
				insertSQL.Parameters.Add("@Version", SqlDbType.Char);
				insertSQL.Parameters.Add("@ReleaseDate", SqlDbType.DateTime);
				insertSQL.Parameters.Add("@Releaser", SqlDbType.Int);
				insertSQL.Parameters.Add("@Comment", SqlDbType.VarChar);

				// Values are taken by position, so the row must follow RelColIndex order, as rows
				// from NewRow do.
				insertSQL.Parameters["@ProjectID"].Value = row[RelColIndex.ProjectID];
				insertSQL.Parameters["@ProgramID"].Value = row[RelColIndex.ProgramID];
				insertSQL.Parameters["@Version"].Value = row[RelColIndex.Version];
				insertSQL.Parameters["@ReleaseDate"].Value = row[RelColIndex.ReleaseDate];
				insertSQL.Parameters["@Releaser"].Value = row[RelColIndex.Releaser];
				insertSQL.Parameters["@Comment"].Value = row[RelColIndex.Comment];

				if(insertSQL.ExecuteNonQuery() == 0){
					throw new BugDBException(ErrorCode.InsertUser);
				}
				trans.Commit();
			}  catch(Exception e) {
				if (trans!=null) trans.Rollback();
				// A SqlException with number 2627 is rethrown as a BugDBException with
				// RegisteredVersion that wraps the original; any other exception is rethrown
				// unchanged after the rollback.
				if(e is SqlException && ((SqlException)e).Number == 2627){
					throw new BugDBException(ErrorCode.RegisteredVersion, e);
				}
				throw(e);
			} finally {
				CloseConnection();
			}
		}

		/// <summary>
		/// 全リリースの削除
		/// </summary>
		/// <param name="projectID">プロジェクトID</param>
		/// <param name="trans">トランザクション</param>
		/// <param name="connection">コネクション</param>
		public void AllDelete(int projectID,
			SqlTransaction trans, SqlConnection connection)
		{
			SqlCommand	deleteSQL = new SqlCommand();

			try{
				// Runs in the caller's transaction without committing, and deleting zero rows is
				// not an error.
				deleteSQL.CommandText = "DELETE release WHERE project_id = " + projectID + "\n";

				deleteSQL.Connection = connection;
				deleteSQL.Transaction = trans;

				deleteSQL.ExecuteNonQuery();
			} catch(Exception e) {
				throw(e);
			}
		}

		/// <summary>
		/// リリース情報の行データの取得（初期値設定時に使用）
		/// </summary>
		public DataRow NewRow()
		{
			DataTable	dt = new DataTable();
			// Column order matches RelColIndex positions 0 to 5, and the Int16 project ID matches
			// AddRelease's SmallInt parameter.
			dt.Columns.Add("ProjectID", System.Type.GetType("System.Int16"));
			dt.Columns.Add("ProgramID", System.Type.GetType("System.Int32"));
			dt.Columns.Add("Version", System.Type.GetType("System.String"));
			dt.Columns.Add("ReleaseDate", System.Type.GetType("System.DateTime"));
			dt.Columns.Add("Releaser", System.Type.GetType("System.Int32"));
			dt.Columns.Add("Comment", System.Type.GetType("System.String"));

			return dt.NewRow();
		}
	}
}
