/*
 * Stores and reads bug records in a SQL Server bug table, with lookups against the priority,
 * status, program, users and release tables. Inserts go through a private AddBug that takes the
 * caller's connection and transaction. This lets the public AddBug wrap one insert, and ImportBug
 * wrap many, in a transaction that each opens, commits or rolls back itself; UpdateBug does the
 * same for a single update. A new bug number is the project's largest bug_id plus one, read inside
 * that same transaction. SearchBug and SearchBug2 build their WHERE clause from identical
 * BugSearchKey rules, with ToSQL adding word-by-word LIKE conditions. ValidationData checks a row
 * before any insert or update reaches the database.
 */
using System;
using System.Data;
using System.Data.SqlClient;

namespace JalveRel.BugDBObjects
{
	/// <summary>
	/// Inherits OpenConnection, CloseConnection and GetDataTable from DBBase and uses them to open,
	/// close and query the database. The constructor does no setup, so an instance holds no state
	/// of its own between calls.
	/// </summary>
	public class Bug : DBBase
	{
		//--------------------------
		// コンストラクタ
		//--------------------------
		public Bug()
		{
		}

		//--------------------------
		// DB Table操作
		//--------------------------
		private int AddBug(DataRow row, SqlTransaction trans, SqlConnection connection)
		{
			// Inserts one row under the caller's transaction and returns the bug number it
			// assigned. It neither commits nor closes the connection, so the caller owns both. The
			// number is fetched before validation runs, so a row that fails ValidationData throws
			// a BugDBException without inserting anything.
			SqlCommand cmd = new SqlCommand();
			
			// INSERT
			int newID = this.GetNewBugID(int.Parse(row[BugColIndex.ProjectID].ToString()), trans, connection);

			// Validation
			this.ValidationData(row);

			try
			{
				// The column list and the VALUES list are matched by position: 22 columns and 22
				// parameters. Adding a column means adding it in both lists and adding a matching
				// parameter below.
				cmd.CommandText = "INSERT INTO bug(project_id ,bug_id ,find_date ,program_id ,version ,component ,summary\n";
				cmd.CommandText+= ",detail ,finder ,priority_id ,status_id ,relation_bug ,carer ,deadline\n";
				cmd.CommandText+= ",cause ,care_detail ,care_clocking ,care_date ,ok_flg ,checker ,check_date ,comment)\n";
				cmd.CommandText+= "VALUES (@ProjectID ,@ID ,@FindDate ,@ProgramID ,@Version ,@Component ,@Summary ,@Detail\n";
				cmd.CommandText+= ",@FinderID ,@PriorityID ,@StatusID ,@RelationBug ,@CarerID ,@Deadline\n";
				cmd.CommandText+= ",@Cause ,@CareDetail ,@CareClocking ,@CareDate ,@OkFlg ,@CheckerID ,@CheckDate ,@CheckComment)\n";
				// Binding to the caller's connection and transaction puts this insert in the same
				// unit of work as the number lookup. The caller's Commit or Rollback then decides
				// whether the row stays.
				cmd.Connection  = connection;
				cmd.Transaction = trans;
				// Each parameter has an explicit SqlDbType, and each value is copied straight from
				// the row. A DBNull in the row is sent as SQL NULL.
				cmd.Parameters.Add("@ProjectID"    ,SqlDbType.SmallInt);
				cmd.Parameters.Add("@ID"	       ,SqlDbType.Int);
				cmd.Parameters.Add("@FindDate"	   ,SqlDbType.DateTime);
				cmd.Parameters.Add("@ProgramID"	   ,SqlDbType.Int);
				cmd.Parameters.Add("@Version"	   ,SqlDbType.Char);
				cmd.Parameters.Add("@Component"	   ,SqlDbType.VarChar);
				cmd.Parameters.Add("@Summary"	   ,SqlDbType.VarChar);
				cmd.Parameters.Add("@Detail"	   ,SqlDbType.VarChar);
				cmd.Parameters.Add("@FinderID"	   ,SqlDbType.Int);
				cmd.Parameters.Add("@PriorityID"   ,SqlDbType.SmallInt);
				cmd.Parameters.Add("@StatusID"	   ,SqlDbType.SmallInt);
				cmd.Parameters.Add("@RelationBug"  ,SqlDbType.VarChar);
				cmd.Parameters.Add("@CarerID"	   ,SqlDbType.Int);
				cmd.Parameters.Add("@Deadline"	   ,SqlDbType.DateTime);
				cmd.Parameters.Add("@Cause"		   ,SqlDbType.VarChar);
				cmd.Parameters.Add("@CareDetail"   ,SqlDbType.VarChar);
				cmd.Parameters.Add("@CareClocking" ,SqlDbType.Real);
				cmd.Parameters.Add("@CareDate"	   ,SqlDbType.DateTime);
				cmd.Parameters.Add("@OkFlg"		   ,SqlDbType.Char);
				cmd.Parameters.Add("@CheckerID"	   ,SqlDbType.Int);
				cmd.Parameters.Add("@CheckDate"	   ,SqlDbType.DateTime);
				cmd.Parameters.Add("@CheckComment" ,SqlDbType.VarChar);
				cmd.Parameters["@ProjectID"   ].Value = row[BugColIndex.ProjectID];
				// @ID takes the freshly computed number rather than the row's BugID column, so any
				// BugID the row carries is ignored on insert.
				cmd.Parameters["@ID"		  ].Value = newID;
				// A DBNull find date has an empty ToString, so it falls back to the application's
				// clock at insert time. For example, an imported row with a blank find_date
				// (turned into DBNull by MyNVL) gets DateTime.Now.
				if (row[BugColIndex.FindDate].ToString() != "") 
				{
					cmd.Parameters["@FindDate"].Value = row[BugColIndex.FindDate];
				}
				else
				{
					cmd.Parameters["@FindDate"].Value = System.DateTime.Now;
				}
				cmd.Parameters["@ProgramID"   ].Value = row[BugColIndex.ProgramID];
				cmd.Parameters["@Version"	  ].Value = row[BugColIndex.Version];
				cmd.Parameters["@Component"	  ].Value = row[BugColIndex.Component];
				cmd.Parameters["@Summary"	  ].Value = row[BugColIndex.Summary];
				cmd.Parameters["@Detail" 	  ].Value = row[BugColIndex.Detail];
				cmd.Parameters["@FinderID"	  ].Value = row[BugColIndex.FinderID];
				cmd.Parameters["@PriorityID"  ].Value = row[BugColIndex.PriorityID];
				cmd.Parameters["@StatusID"	  ].Value = row[BugColIndex.StatusID];
				cmd.Parameters["@RelationBug" ].Value = row[BugColIndex.RelationBug];
				cmd.Parameters["@CarerID"	  ].Value = row[BugColIndex.CarerID];
				cmd.Parameters["@Deadline"	  ].Value = row[BugColIndex.Deadline];
				cmd.Parameters["@Cause" 	  ].Value = row[BugColIndex.Cause];
				cmd.Parameters["@CareDetail"  ].Value = row[BugColIndex.CareDetail];
				cmd.Parameters["@CareClocking"].Value = row[BugColIndex.CareClocking];
				cmd.Parameters["@CareDate"	  ].Value = row[BugColIndex.CareDate];
				cmd.Parameters["@OkFlg"		  ].Value = row[BugColIndex.OkFlg];
				cmd.Parameters["@CheckerID"	  ].Value = row[BugColIndex.CheckerID];
				cmd.Parameters["@CheckDate"	  ].Value = row[BugColIndex.CheckDate];
				cmd.Parameters["@CheckComment"].Value = row[BugColIndex.CheckComment];
				// ExecuteNonQuery returns the number of affected rows. Zero means nothing was
				// inserted, and that is raised as a BugDBException carrying the insert error code.
				if (cmd.ExecuteNonQuery() == 0)
				{
					throw new BugDBException(ErrorCode.InsertBug); 
				}
			}
			catch(Exception e){throw e;}
			return newID;
		}

		//--------------------------
		// 公開メソッド
		//--------------------------
		public int AddBug(DataRow row)
		{
			// Opens its own connection and transaction around a single insert. On any exception it
			// rolls back and rethrows, and the finally block closes the connection on both the
			// success and the failure path.
			SqlConnection connection = this.OpenConnection();
			SqlTransaction trans = null;
			try 
			{
				// The transaction spans both the new-number lookup and the insert, so both run on
				// the same connection.
				trans = connection.BeginTransaction(System.Data.IsolationLevel.ReadUncommitted);

				// Forces status 1 onto every bug added through this entry point, overwriting the
				// caller's StatusID in the row it passed in. ImportBug calls the private overload
				// instead, so imported statuses are kept.
				row[BugColIndex.StatusID] = 1;
				int ret = this.AddBug(row, trans, connection);

				trans.Commit();

				return ret;
			}
			catch (Exception e)
			{
				// trans is still null if BeginTransaction itself threw, so Rollback is only
				// attempted on a transaction that exists.
				if (trans != null) trans.Rollback();
				throw e;
			}
			finally
			{
				this.CloseConnection();
			}
		}

		/// <summary>
		/// Returns the next bug number for a project. The CASE turns the NULL that MAX gives over
		/// no rows into 0. So an empty project yields 1, and a project whose highest bug_id is 41
		/// yields 42. This overload runs outside any transaction through GetDataTable.
		/// </summary>
		public int GetNewBugID(int projectID)
		{
			SqlCommand cmd = new SqlCommand();
			cmd.CommandText = "SELECT CASE WHEN max(bug_id) is null THEN 0 ELSE max(bug_id) END FROM bug\n";
			cmd.CommandText+= "WHERE project_id = " + projectID + "\n";
			DataTable tbl = this.GetDataTable(cmd);
			// An aggregate without GROUP BY returns exactly one row, so Rows[0] exists even when
			// the project has no bugs.
			DataRow row = tbl.Rows[0];
			int newID = int.Parse(row[0].ToString());

			return newID + 1;
		}

		/// <summary>
		/// Same calculation as the overload above, but the command carries the caller's connection
		/// and transaction, so it sees rows inserted earlier in that transaction. ImportBug relies
		/// on this: each imported row gets the number after the one just inserted, and the 100-bug
		/// check reads the running count.
		/// </summary>
		public int GetNewBugID(int projectID, SqlTransaction trans, SqlConnection connection)
		{
			SqlCommand cmd = new SqlCommand();
			cmd.CommandText = "SELECT CASE WHEN max(bug_id) is null THEN 0 ELSE max(bug_id) END FROM bug\n";
			cmd.CommandText+= "WHERE project_id = " + projectID + "\n";
			cmd.Connection  = connection;
			cmd.Transaction = trans;
			DataTable tbl = this.GetDataTable(cmd);
			DataRow row = tbl.Rows[0];
			int newID = int.Parse(row[0].ToString());

			return newID + 1;
		}

		/// <summary>
		/// Selects from bug with LEFT OUTER JOINs, so a bug whose priority, carer, status or
		/// program has no matching master row still appears, with NULL names. Every filter below is
		/// ANDed onto the project condition, and each filter is skipped when the key holds its
		/// unset value.
		/// </summary>
		public DataTable SearchBug(BugSearchKey key)
		{
			SqlCommand cmd = new SqlCommand();
			cmd.CommandText = "SELECT bug.bug_id, prg.program_name, pri.priority_name, usr.user_name, sts.status_name, bug.deadline, bug.summary, prg.memo\n";
			cmd.CommandText+= "FROM bug\n";
			cmd.CommandText+= "LEFT OUTER JOIN priority pri ON bug.priority_id = pri.priority_id\n";
			cmd.CommandText+= "LEFT OUTER JOIN users usr    ON bug.carer = usr.user_no\n";
			cmd.CommandText+= "LEFT OUTER JOIN status sts   ON bug.status_id = sts.status_id\n";
			cmd.CommandText+= "LEFT OUTER JOIN program prg  ON bug.project_id = prg.project_id and bug.program_id = prg.program_id\n";
			cmd.CommandText+= "WHERE bug.project_id = " + key.ProjectID + "\n";
			// A BugID1 of 0 disables the range. Otherwise BETWEEN is inclusive at both ends: 5 and
			// 9 match bugs 5 through 9.
			if (key.BugID1 != 0)
			{
				cmd.CommandText+= "  AND bug.bug_id BETWEEN " + key.BugID1 + " AND " + key.BugID2 + "\n";
			}
			// find_date is compared as text in style 111 (yyyy/mm/dd). FindDate1 and FindDate2
			// must use the same zero-padded form for the string comparison to follow date order. A
			// null FindDate2 is sent as NULL, and a BETWEEN against NULL matches no row.
			if (key.FindDate1 != "")
			{
				cmd.CommandText+= "  AND CONVERT(varchar, bug.find_date, 111) BETWEEN @FindDate1 AND @FindDate2\n";
				cmd.Parameters.AddWithValue("@FindDate1", (object)key.FindDate1 ?? DBNull.Value);
				cmd.Parameters.AddWithValue("@FindDate2", (object)key.FindDate2 ?? DBNull.Value);
			}
			if (key.ProgramID != -1)
			{
				cmd.CommandText+= "  AND bug.program_id = " + key.ProgramID + "\n";
			}
			// Version and Component are exact matches, bound as parameters. An empty string turns
			// each filter off.
			if (key.Version != "")
			{
				cmd.CommandText+= "  AND bug.version = @Version\n";
				cmd.Parameters.AddWithValue("@Version", (object)key.Version ?? DBNull.Value);
			}
			if (key.Component != "")
			{
				cmd.CommandText+= "  AND bug.component = @Component\n";
				cmd.Parameters.AddWithValue("@Component", (object)key.Component ?? DBNull.Value);
			}
			// ToSQL adds parameters @Summary0, @Summary1 and so on to cmd and returns their LIKE
			// conditions. The surrounding parentheses keep an OR-joined group from binding with
			// the outer ANDs.
			if (key.Summary != "")
			{
				cmd.CommandText+= "  AND (" + this.ToSQL(cmd, "@Summary", "bug.summary", key.SummaryAndSearch, key.Summary) + ")\n";
			}
			if (key.Detail != "")
			{
				cmd.CommandText+= "  AND (" + this.ToSQL(cmd, "@Detail", "bug.detail", key.DetailAndSearch, key.Detail) + ")\n";
			}
			if (key.CarerID != -1)
			{
				cmd.CommandText+= "  And bug.carer = " + key.CarerID + "\n";
			}
			// Zeros in the array are dropped, and the rest are joined with commas. For example,
			// {2,0,3} builds ",2,3", the Substring removes the leading comma, and the clause
			// becomes priority_id in (2,3). An array of only zeros adds no filter.
			if (key.Priority != null)
			{
				string wkPriority = "";
				foreach(int wkInt in key.Priority)
				{
					if (wkInt != 0)
					{
						wkPriority += "," + wkInt;
					}
				}
				if (wkPriority != "")
				{
					wkPriority = wkPriority.Substring(1, wkPriority.Length - 1);
					cmd.CommandText+= "  AND bug.priority_id in (" + wkPriority + ")\n";
				}
			}
			// Same joining as the priority list: zeros are skipped, the leading comma is removed,
			// and an all-zero array adds nothing.
			if (key.Status != null)
			{
				string wkStatus = "";
				foreach(int wkInt in key.Status)
				{
					if (wkInt != 0)
					{
						wkStatus += "," + wkInt;
					}
				}
				if (wkStatus != "")
				{
					wkStatus = wkStatus.Substring(1, wkStatus.Length - 1);
					cmd.CommandText+= "  AND bug.status_id in (" + wkStatus + ")\n";
				}
			}
			// In SQL Server, GETDATE() - n subtracts n days. Both sides are compared as yyyy/mm/dd
			// text, so 0 keeps bugs updated today and 7 keeps bugs updated within the last seven
			// days. last_update is written by UpdateBug.
			if (key.LastUpdate != -1)
			{
				cmd.CommandText+= "  AND CONVERT(varchar, bug.last_update, 111) >= CONVERT(varchar, GETDATE() - " + key.LastUpdate + ", 111)\n";
			}
			// Matches bugs whose carer column holds -1. Combined with a CarerID filter set to
			// another value, no rows remain.
			if (key.CarerUnEntry)
			{
				cmd.CommandText+= "  AND bug.carer = -1\n";
			}
			// Applies only when both ends are set. The DateTime values are embedded as quoted text
			// from their ToString form, and BETWEEN includes both ends.
			if (key.CareDate1 != DateTime.MinValue && key.CareDate2 != DateTime.MinValue)
			{
				cmd.CommandText+= "  AND bug.care_date BETWEEN '" + key.CareDate1 + "' AND '" + key.CareDate2 + "'\n";
			}
			return this.GetDataTable(cmd);
		}

		/// <summary>
		/// Applies the same filters as SearchBug, in the same order, but returns every displayable
		/// field under Japanese column aliases. Users are joined three times (finder, carer and
		/// checker), and dates are cut to yyyy/mm/dd text. A change to the filter rules must be
		/// made in both methods to keep their results consistent.
		/// </summary>
		public DataTable SearchBug2(BugSearchKey key)
		{
			SqlCommand cmd = new SqlCommand();
			cmd.CommandText = "SELECT\n";
			cmd.CommandText+= "    bug.bug_id as ID\n";
			cmd.CommandText+= "   ,prg.program_name as プログラム名\n";
			cmd.CommandText+= "   ,prg.memo as プログラム説明\n";
			cmd.CommandText+= "   ,pri.priority_name as 重要度\n";
			cmd.CommandText+= "   ,car.user_name as 対処者\n";
			cmd.CommandText+= "   ,sts.status_name as 状態\n";
			cmd.CommandText+= "   ,CONVERT(varchar,bug.deadline,111) as 対処期限\n";
			cmd.CommandText+= "   ,bug.summary as 要約\n";
			cmd.CommandText+= "   ,CONVERT(varchar,bug.find_date,111) as 発生日時\n";
			cmd.CommandText+= "   ,bug.version as バージョン\n";
			cmd.CommandText+= "   ,bug.component as コンポーネント\n";
			cmd.CommandText+= "   ,bug.detail as 詳細\n";
			cmd.CommandText+= "   ,fin.user_name as 発見者\n";
			cmd.CommandText+= "   ,bug.relation_bug as 関連バグ\n";
			cmd.CommandText+= "   ,bug.cause as 原因\n";
			cmd.CommandText+= "   ,bug.care_detail as 対処内容\n";
			cmd.CommandText+= "   ,bug.care_clocking as 対処に要した時間\n";
			cmd.CommandText+= "   ,CONVERT(varchar,bug.care_date,111) as 対処日時\n";
			// The confirmation column stays NULL until check_date is set. After that, ok_flg 1
			// shows 'OK' and any other value shows 'NG'.
			cmd.CommandText+= "   ,CASE WHEN bug.check_date is null THEN null ELSE CASE WHEN bug.ok_flg = 1 THEN 'OK' ELSE 'NG' END END as 確認\n";
			cmd.CommandText+= "   ,chk.user_name as 確認者\n";
			cmd.CommandText+= "   ,CONVERT(varchar,bug.check_date,111) as 確認日時\n";
			cmd.CommandText+= "   ,bug.comment as 確認時コメント\n";
			cmd.CommandText+= "FROM bug\n";
			cmd.CommandText+= "LEFT OUTER JOIN priority pri ON bug.priority_id = pri.priority_id\n";
			cmd.CommandText+= "LEFT OUTER JOIN status sts   ON bug.status_id = sts.status_id\n";
			cmd.CommandText+= "LEFT OUTER JOIN program prg  ON bug.project_id = prg.project_id AND bug.program_id = prg.program_id\n";
			cmd.CommandText+= "LEFT OUTER JOIN users fin    ON bug.finder = fin.user_no\n";
			cmd.CommandText+= "LEFT OUTER JOIN users car    ON bug.carer = car.user_no\n";
			cmd.CommandText+= "LEFT OUTER JOIN users chk    ON bug.checker = chk.user_no\n";
			cmd.CommandText+= "WHERE bug.project_id = " + key.ProjectID + "\n";
			if (key.BugID1 != 0)
			{
				cmd.CommandText+= "  AND bug.bug_id BETWEEN " + key.BugID1 + " AND " + key.BugID2 + "\n";
			}
			if (key.FindDate1 != "")
			{
				cmd.CommandText+= "  AND CONVERT(varchar, bug.find_date, 111) BETWEEN @FindDate1 AND @FindDate2\n";
				cmd.Parameters.AddWithValue("@FindDate1", (object)key.FindDate1 ?? DBNull.Value);
				cmd.Parameters.AddWithValue("@FindDate2", (object)key.FindDate2 ?? DBNull.Value);
			}
			if (key.ProgramID != -1)
			{
				cmd.CommandText+= "  AND bug.program_id = " + key.ProgramID + "\n";
			}
			if (key.Version != "")
			{
				cmd.CommandText+= "  AND bug.version = @Version\n";
				cmd.Parameters.AddWithValue("@Version", (object)key.Version ?? DBNull.Value);
			}
			if (key.Component != "")
			{
				cmd.CommandText+= "  AND bug.component = @Component\n";
				cmd.Parameters.AddWithValue("@Component", (object)key.Component ?? DBNull.Value);
			}
			if (key.Summary != "")
			{
				cmd.CommandText+= "  AND (" + this.ToSQL(cmd, "@Summary", "bug.summary", key.SummaryAndSearch, key.Summary) + ")\n";
			}
			if (key.Detail != "")
			{
				cmd.CommandText+= "  AND (" + this.ToSQL(cmd, "@Detail", "bug.detail", key.DetailAndSearch, key.Detail) + ")\n";
			}
			if (key.CarerID != -1)
			{
				cmd.CommandText+= "  And bug.carer = " + key.CarerID + "\n";
			}
			if (key.Priority != null)
			{
				string wkPriority = "";
				foreach(int wkInt in key.Priority)
				{
					if (wkInt != 0)
					{
						wkPriority += "," + wkInt;
					}
				}
				if (wkPriority != "")
				{
					wkPriority = wkPriority.Substring(1, wkPriority.Length - 1);
					cmd.CommandText+= "  AND bug.priority_id in (" + wkPriority + ")\n";
				}
			}
			if (key.Status != null)
			{
				string wkStatus = "";
				foreach(int wkInt in key.Status)
				{
					if (wkInt != 0)
					{
						wkStatus += "," + wkInt;
					}
				}
				if (wkStatus != "")
				{
					wkStatus = wkStatus.Substring(1, wkStatus.Length - 1);
					cmd.CommandText+= "  AND bug.status_id in (" + wkStatus + ")\n";
				}
			}
			if (key.LastUpdate != -1)
			{
				cmd.CommandText+= "  AND CONVERT(varchar, bug.last_update, 111) >= CONVERT(varchar, GETDATE() - " + key.LastUpdate + ", 111)\n";
			}
			if (key.CarerUnEntry)
			{
				cmd.CommandText+= "  AND bug.carer = -1\n";
			}
			if (key.CareDate1 != DateTime.MinValue && key.CareDate2 != DateTime.MinValue)
			{
				cmd.CommandText+= "  AND bug.care_date BETWEEN '" + key.CareDate1 + "' AND '" + key.CareDate2 + "'\n";
			}
			return this.GetDataTable(cmd);
		}

		/// <summary>
		/// 検索文字列からSQLのWhere部を作る
		/// </summary>
		/// <param name="cmd">パラメータを追加するコマンド</param>
		/// <param name="paramName">パラメータ名の接頭辞</param>
		/// <param name="itemName">カラム名</param>
		/// <param name="andSearch">trueならAND検索、falseならOR検索</param>
		/// <param name="searchMoji">検索文字</param>
		/// <returns>Where部の条件文字列</returns>
		private string ToSQL(SqlCommand cmd, string paramName, string itemName, bool andSearch, string searchMoji)
		{
			// Splits the search text on half-width and full-width spaces, drops empty pieces, and
			// joins one LIKE per word with AND or OR. Each word is bound as paramName followed by
			// its index and is wrapped in % on the server side.
			string ret = "";
			char[] separator = new char[]{' ', '　'};
			// The count of 99 caps the result at 99 pieces. If there are more words, the 99th
			// piece holds the rest of the text, including its spaces.
			string[] wkMoji = searchMoji.Split(separator, 99, StringSplitOptions.RemoveEmptyEntries);
			// Callers only skip an empty string, so text made only of spaces reaches this point
			// and splits to nothing. A single empty word is used instead, which gives LIKE '%' +
			// '' + '%' and matches any non-null value.
			if (wkMoji.Length == 0)
			{
				wkMoji = new string[]{""};
			}
			if (andSearch)
			{
				for (int i=0; i < wkMoji.Length; i++)
				{
					// For example, "login error" searched with AND on bug.summary builds:
					// bug.summary LIKE '%' + @Summary0 + '%' AND bug.summary LIKE '%' + @Summary1
					// + '%', with @Summary0='login' and @Summary1='error'.
					ret += " AND " + itemName + " LIKE '%' + " + paramName + i + " + '%'";
					cmd.Parameters.AddWithValue(paramName + i, wkMoji[i]);
				}
				// Removes the leading " AND " (5 characters) from the joined string. The OR branch
				// below removes " OR " (4 characters).
				ret = ret.Substring(5, ret.Length-5);
			}
			else
			{
				for (int i=0; i < wkMoji.Length; i++)
				{
					ret += " OR " + itemName + " LIKE '%' + " + paramName + i + " + '%'";
					cmd.Parameters.AddWithValue(paramName + i, wkMoji[i]);
				}
				ret = ret.Substring(4, ret.Length-4);
			}
			return ret;
		}


		/// <summary>
		/// Loads one bug with its joined names. The 29 selected columns are in the same order as
		/// the columns NewRow creates, so a row from here and a row from NewRow share column
		/// positions. Both lists must change together.
		/// </summary>
		public DataRow GetBug(int projectID, int bugID)
		{
			SqlCommand cmd = new SqlCommand();
			cmd.CommandText =  "SELECT\n";
			cmd.CommandText += "    bug.project_id\n";
			cmd.CommandText += "   ,bug.bug_id\n";
			cmd.CommandText += "   ,bug.find_date\n";
			cmd.CommandText += "   ,bug.program_id\n";
			cmd.CommandText += "   ,prg.program_name\n";
			cmd.CommandText += "   ,prg.memo\n";
			cmd.CommandText += "   ,bug.version\n";
			cmd.CommandText += "   ,bug.component\n";
			cmd.CommandText += "   ,bug.summary\n";
			cmd.CommandText += "   ,bug.detail\n";
			cmd.CommandText += "   ,bug.finder\n";
			cmd.CommandText += "   ,fin.user_name\n";
			cmd.CommandText += "   ,bug.status_id\n";
			cmd.CommandText += "   ,sts.status_name\n";
			cmd.CommandText += "   ,bug.priority_id\n";
			cmd.CommandText += "   ,pri.priority_name\n";
			cmd.CommandText += "   ,bug.relation_bug\n";
			cmd.CommandText += "   ,bug.carer\n";
			cmd.CommandText += "   ,car.user_name\n";
			cmd.CommandText += "   ,bug.cause\n";
			cmd.CommandText += "   ,bug.care_detail\n";
			cmd.CommandText += "   ,bug.care_clocking\n";
			cmd.CommandText += "   ,bug.care_date\n";
			cmd.CommandText += "   ,bug.ok_flg\n";
			cmd.CommandText += "   ,bug.checker\n";
			cmd.CommandText += "   ,chk.user_name\n";
			cmd.CommandText += "   ,bug.check_date\n";
			cmd.CommandText += "   ,bug.comment\n";
			cmd.CommandText += "   ,bug.deadline\n";
			cmd.CommandText += "FROM bug\n";
			cmd.CommandText += "LEFT OUTER JOIN priority pri ON bug.priority_id = pri.priority_id\n";
			cmd.CommandText += "LEFT OUTER JOIN status sts   ON bug.status_id = sts.status_id\n";
			cmd.CommandText += "LEFT OUTER JOIN program prg  ON bug.project_id = prg.project_id AND bug.program_id = prg.program_id\n";
			cmd.CommandText += "LEFT OUTER JOIN users fin    ON bug.finder = fin.user_no\n";
			cmd.CommandText += "LEFT OUTER JOIN users car    ON bug.carer = car.user_no\n";
			cmd.CommandText += "LEFT OUTER JOIN users chk    ON bug.checker = chk.user_no\n";
			cmd.CommandText += "WHERE bug.project_id = " + projectID + "\n";
			cmd.CommandText += "  AND bug.bug_id = " + bugID + "\n";
			
			DataTable tbl = this.GetDataTable(cmd);
			
			// No row for this project and bug number raises an ArgumentException naming bugID.
			if (tbl.Rows.Count <= 0)
			{
				throw new ArgumentException("bugID");
			}
			
			return tbl.Rows[0];
		}

		/// <summary>
		/// Deletes every bug of a project under the caller's transaction and leaves commit and
		/// close to the caller. ImportBug calls it after deleting attachments and before deleting
		/// programs and releases.
		/// </summary>
		public void AllDelete(int projectID, SqlTransaction trans, SqlConnection connection) 
		{
			SqlCommand cmd = new SqlCommand();

			try 
			{
				cmd.CommandText  = "DELETE bug WHERE project_id = " + projectID + "\n";
				cmd.Connection  = connection;
				cmd.Transaction = trans;
				cmd.ExecuteNonQuery();
			}
			catch(Exception e) { throw e; }
		}

		/// <summary>
		/// Lists the distinct versions recorded in release for this program, sorted in descending
		/// text order, so "1.9" comes before "1.10". If the program has none, the versions stored
		/// under program_id -1 in the same project are returned instead.
		/// </summary>
		public DataTable GetVersionList(int projectID, int programID)
		{
			SqlCommand cmd = new SqlCommand();
			cmd.CommandText = "SELECT DISTINCT version\n";
			cmd.CommandText+= "FROM release\n";
			cmd.CommandText+= "WHERE project_id = " + projectID + "\n";
			cmd.CommandText+= "  AND program_id = " + programID + "\n";
			cmd.CommandText+= "ORDER BY version DESC\n";
			DataTable tbl = this.GetDataTable(cmd);
			
			if (tbl.Rows.Count <= 0)
			{
				cmd.CommandText = "SELECT DISTINCT version\n";
				cmd.CommandText+= "FROM release\n";
				cmd.CommandText+= "WHERE project_id = " + projectID + "\n";
				cmd.CommandText+= "  AND program_id = -1\n";
				cmd.CommandText+= "ORDER BY version DESC\n";
				tbl = this.GetDataTable(cmd);
			
				if (tbl.Rows.Count < 0)
				{
					throw new ArgumentException("bugID");
				}
			}
			return tbl;
		}

		/// <summary>
		/// Lists the distinct components already used on this program's bugs in the project, in no
		/// guaranteed order.
		/// </summary>
		public DataTable GetComponentList(int projectID, int programID)
		{
			SqlCommand cmd = new SqlCommand();
			cmd.CommandText = "SELECT DISTINCT component\n";
			cmd.CommandText+= "FROM bug\n";
			cmd.CommandText+= "WHERE project_id = " + projectID + "\n";
			cmd.CommandText+= "  AND program_id = " + programID + "\n";
			DataTable tbl = this.GetDataTable(cmd);
			
			if (tbl.Rows.Count < 0)
			{
				throw new ArgumentException("bugID");
			}
			return tbl;
		}

		/// <summary>
		/// Updates one bug identified by project and bug number, in its own connection and
		/// transaction. Zero affected rows means no such bug exists, and that raises the update
		/// error code.
		/// </summary>
		public void UpdateBug(DataRow row)
		{
			SqlTransaction trans = null;
			SqlConnection connection = this.OpenConnection();

			SqlCommand cmd = new SqlCommand();

			try 
			{
				// Validation
				this.ValidationData(row);

				// ValidationData runs before the transaction starts. A validation failure
				// therefore reaches the catch with trans still null, and no rollback is attempted.
				trans = connection.BeginTransaction(System.Data.IsolationLevel.ReadUncommitted);

				cmd.CommandText = "UPDATE bug\n";
				cmd.CommandText+= "SET program_id = @ProgramID\n";
				cmd.CommandText+= "   ,version = @Version\n";
				cmd.CommandText+= "   ,component = @Component\n";
				cmd.CommandText+= "   ,summary = @Summary\n";
				cmd.CommandText+= "   ,detail = @Detail\n";
				cmd.CommandText+= "   ,finder = @FinderID\n";
				cmd.CommandText+= "   ,status_id = @StatusID\n";
				cmd.CommandText+= "   ,priority_id = @PriorityID\n";
				cmd.CommandText+= "   ,relation_bug = @RelationBug\n";
				cmd.CommandText+= "   ,carer = @CarerID\n";
				cmd.CommandText+= "   ,cause = @Cause\n";
				cmd.CommandText+= "   ,care_detail = @CareDetail\n";
				cmd.CommandText+= "   ,care_clocking = @CareClocking\n";
				// care_date is stamped by the server once: the first update that saves status 4
				// while care_date is NULL sets it to GETDATE(), and later updates keep it.
				// check_date works the same way with status 5. GetBugCnt2 counts bugs by this
				// care_date.
				cmd.CommandText+= "   ,care_date = CASE WHEN care_date is null THEN CASE WHEN @StatusID = '4' THEN GETDATE() ELSE care_date END ELSE care_date END\n";
				cmd.CommandText+= "   ,ok_flg = @OkFlg\n";
				cmd.CommandText+= "   ,checker = @CheckerID\n";
				cmd.CommandText+= "   ,check_date = CASE WHEN check_date is null THEN CASE WHEN @StatusID = '5' THEN GETDATE() ELSE check_date END ELSE check_date END\n";
				cmd.CommandText+= "   ,comment = @CheckComment\n";
				cmd.CommandText+= "   ,deadline = @Deadline\n";
				// last_update receives the application's current time on every update. The
				// LastUpdate search filter reads this column.
				cmd.CommandText+= "   ,last_update = @LastUpdate\n";
				cmd.CommandText+= "WHERE project_id = @ProjectID\n";
				cmd.CommandText+= "  AND bug_id = @ID";
				cmd.Connection  = connection;
				cmd.Transaction = trans;
				cmd.Parameters.Add("@ProjectID"    ,SqlDbType.SmallInt);
				cmd.Parameters.Add("@ID"	       ,SqlDbType.Int);
				cmd.Parameters.Add("@ProgramID"	   ,SqlDbType.Int);
				cmd.Parameters.Add("@Version"	   ,SqlDbType.Char);
				cmd.Parameters.Add("@Component"	   ,SqlDbType.VarChar);
				cmd.Parameters.Add("@Summary"	   ,SqlDbType.VarChar);
				cmd.Parameters.Add("@Detail"	   ,SqlDbType.VarChar);
				cmd.Parameters.Add("@FinderID"	   ,SqlDbType.Int);
				cmd.Parameters.Add("@PriorityID"   ,SqlDbType.SmallInt);
				cmd.Parameters.Add("@StatusID"	   ,SqlDbType.SmallInt);
				cmd.Parameters.Add("@RelationBug"  ,SqlDbType.VarChar);
				cmd.Parameters.Add("@CarerID"	   ,SqlDbType.Int);
				cmd.Parameters.Add("@Deadline"	   ,SqlDbType.DateTime);
				cmd.Parameters.Add("@Cause"		   ,SqlDbType.VarChar);
				cmd.Parameters.Add("@CareDetail"   ,SqlDbType.VarChar);
				cmd.Parameters.Add("@CareClocking" ,SqlDbType.Real);
				cmd.Parameters.Add("@CareDate"	   ,SqlDbType.DateTime);
				cmd.Parameters.Add("@OkFlg"		   ,SqlDbType.Char);
				cmd.Parameters.Add("@CheckerID"	   ,SqlDbType.Int);
				cmd.Parameters.Add("@CheckDate"	   ,SqlDbType.DateTime);
				cmd.Parameters.Add("@CheckComment" ,SqlDbType.VarChar);
				cmd.Parameters.Add("@LastUpdate"   ,SqlDbType.DateTime);
				// The bug number is taken from the row's BugID column, unlike the insert, which
				// computes its own number.
				cmd.Parameters["@ProjectID"   ].Value = row[BugColIndex.ProjectID];
				cmd.Parameters["@ID"		  ].Value = row[BugColIndex.BugID];
				cmd.Parameters["@ProgramID"   ].Value = row[BugColIndex.ProgramID];
				cmd.Parameters["@Version"	  ].Value = row[BugColIndex.Version];
				cmd.Parameters["@Component"	  ].Value = row[BugColIndex.Component];
				cmd.Parameters["@Summary"	  ].Value = row[BugColIndex.Summary];
				cmd.Parameters["@Detail" 	  ].Value = row[BugColIndex.Detail];
				cmd.Parameters["@FinderID"	  ].Value = row[BugColIndex.FinderID];
				cmd.Parameters["@PriorityID"  ].Value = row[BugColIndex.PriorityID];
				cmd.Parameters["@StatusID"	  ].Value = row[BugColIndex.StatusID];
				cmd.Parameters["@RelationBug" ].Value = row[BugColIndex.RelationBug];
				cmd.Parameters["@CarerID"	  ].Value = row[BugColIndex.CarerID];
				cmd.Parameters["@Deadline"	  ].Value = row[BugColIndex.Deadline];
				cmd.Parameters["@Cause" 	  ].Value = row[BugColIndex.Cause];
				cmd.Parameters["@CareDetail"  ].Value = row[BugColIndex.CareDetail];
				cmd.Parameters["@CareClocking"].Value = row[BugColIndex.CareClocking];
				cmd.Parameters["@CareDate"	  ].Value = row[BugColIndex.CareDate];
				cmd.Parameters["@OkFlg"		  ].Value = row[BugColIndex.OkFlg];
				cmd.Parameters["@CheckerID"	  ].Value = row[BugColIndex.CheckerID];
				cmd.Parameters["@CheckDate"	  ].Value = row[BugColIndex.CheckDate];
				cmd.Parameters["@CheckComment"].Value = row[BugColIndex.CheckComment];
				cmd.Parameters["@LastUpdate"  ].Value = System.DateTime.Now;
				if (cmd.ExecuteNonQuery() == 0)
				{
					throw new BugDBException(ErrorCode.UpdateBug); 
				}
				trans.Commit();
			}
			catch(Exception e)
			{
				if (trans != null) trans.Rollback();
				throw e;
			}
			finally
			{
				this.CloseConnection();
			}

		}

		/// <summary>
		/// Builds an empty row in a new, untyped DataTable with 29 typed columns. Callers fill it
		/// by BugColIndex position before AddBug or UpdateBug. Each call creates a new table, so
		/// rows from separate calls belong to different tables.
		/// </summary>
		public DataRow NewRow()
		{
			DataTable tbl = new DataTable();
			tbl.Columns.Add("ProjectID"		, Type.GetType("System.Int16"));
			tbl.Columns.Add("BugID"			, Type.GetType("System.Int32"));
			tbl.Columns.Add("FindDate"		, Type.GetType("System.DateTime"));
			tbl.Columns.Add("ProgramID"		, Type.GetType("System.Int32"));
			tbl.Columns.Add("ProgramName"	, Type.GetType("System.String"));
			tbl.Columns.Add("ProgramMemo"	, Type.GetType("System.String"));
			tbl.Columns.Add("Version"		, Type.GetType("System.String"));
			tbl.Columns.Add("Component"		, Type.GetType("System.String"));
			tbl.Columns.Add("Summary"		, Type.GetType("System.String"));
			tbl.Columns.Add("Detail"		, Type.GetType("System.String"));
			tbl.Columns.Add("FinderID"		, Type.GetType("System.Int32"));
			tbl.Columns.Add("FinderName"	, Type.GetType("System.String"));
			tbl.Columns.Add("StatusID"		, Type.GetType("System.Int16"));
			tbl.Columns.Add("StatusName"	, Type.GetType("System.String"));
			tbl.Columns.Add("PriorityID"	, Type.GetType("System.Int16"));
			tbl.Columns.Add("PriorityName"	, Type.GetType("System.String"));
			tbl.Columns.Add("RelationBug"	, Type.GetType("System.String"));
			tbl.Columns.Add("CarerID"		, Type.GetType("System.Int32"));
			tbl.Columns.Add("CarerName"		, Type.GetType("System.String"));
			tbl.Columns.Add("Cause"			, Type.GetType("System.String"));
			tbl.Columns.Add("CareDetail"	, Type.GetType("System.String"));
			tbl.Columns.Add("CareClocking"	, Type.GetType("System.Single"));
			tbl.Columns.Add("CareDate"		, Type.GetType("System.DateTime"));
			tbl.Columns.Add("OkFlg"			, Type.GetType("System.String"));
			tbl.Columns.Add("CheckerID"		, Type.GetType("System.Int32"));
			tbl.Columns.Add("CheckerName"	, Type.GetType("System.String"));
			tbl.Columns.Add("CheckDate"		, Type.GetType("System.DateTime"));
			tbl.Columns.Add("CheckComment"	, Type.GetType("System.String"));
			tbl.Columns.Add("Deadline"		, Type.GetType("System.DateTime"));
			return tbl.NewRow();
		}

		/// <summary>
		/// Counts bugs per find day as yyyy/mm/dd text, limited to one program unless programID is
		/// -1. Because that text has fixed width, sorting it alphabetically also sorts it by date.
		/// </summary>
		public DataTable GetBugCnt(int projectID, int programID)
		{
			SqlCommand cmd = new SqlCommand();

			cmd.CommandText =  "SELECT convert(varchar,find_date,111) fdate, count(*) as cnt\n";
			cmd.CommandText += "FROM bug\n";
			cmd.CommandText += "WHERE project_id = " + projectID + "\n";
			if (programID != -1)
			{
				cmd.CommandText += "  AND program_id = " + programID + "\n";
			}
			cmd.CommandText += "GROUP BY convert(varchar,find_date,111)\n";
			cmd.CommandText += "ORDER BY fdate\n";
			
			DataTable tbl = this.GetDataTable(cmd);
			
			return tbl;
		}

		/// <summary>
		/// Counts bugs per care day among bugs with status_id 4 or higher. Bugs with no care_date
		/// fall into one group whose fdate is NULL.
		/// </summary>
		public DataTable GetBugCnt2(int projectID, int programID)
		{
			SqlCommand cmd = new SqlCommand();

			cmd.CommandText =  "SELECT convert(varchar,care_date,111) fdate, count(*) as cnt\n";
			cmd.CommandText += "FROM bug\n";
			cmd.CommandText += "WHERE project_id = " + projectID + "\n";
			cmd.CommandText += "  AND status_id >= 4\n";
			if (programID != -1)
			{
				cmd.CommandText += "  AND program_id = " + programID + "\n";
			}
			cmd.CommandText += "GROUP BY convert(varchar,care_date,111)\n";
			cmd.CommandText += "ORDER BY fdate\n";
			
			DataTable tbl = this.GetDataTable(cmd);
			
			return tbl;
		}

		/// <summary>
		/// Sums care_clocking per priority, grouped according to sumKubun. The values are: 0 per
		/// program, 11 per day and program, 12 per day across programs, 21 per month and program,
		/// and any other value per month across programs. Inner joins drop bugs without a matching
		/// program or priority row. Rows with priority -1, or with NULL or zero hours, are
		/// excluded.
		/// </summary>
		public DataTable GetManHour(int projectID, int sumKubun)
		{
			SqlCommand cmd = new SqlCommand();

			if (sumKubun == 0)
			{
				// プログラム毎
				cmd.CommandText =  "SELECT\n";
				// The empty care_date keeps the same column set as the dated branches, so every
				// branch returns the same seven columns.
				cmd.CommandText += "    '' as care_date\n";
				cmd.CommandText += "   ,bug.program_id\n";
				cmd.CommandText += "   ,max(prg.program_name) as program_name\n";
				cmd.CommandText += "   ,max(prg.memo) as program_memo\n";
				cmd.CommandText += "   ,bug.priority_id\n";
				cmd.CommandText += "   ,max(pri.priority_name) as priority_name\n";
				cmd.CommandText += "   ,sum(bug.care_clocking) as man_hour\n";
				cmd.CommandText += "FROM bug, program prg, priority pri\n";
				cmd.CommandText += "WHERE bug.project_id = " + projectID + "\n";
				cmd.CommandText += "  AND bug.priority_id <> -1\n";
				cmd.CommandText += "  AND case when bug.care_clocking is null then 0 else bug.care_clocking end <> 0\n";
				cmd.CommandText += "  AND bug.project_id = prg.project_id\n";
				cmd.CommandText += "  AND bug.program_id = prg.program_id\n";
				cmd.CommandText += "  AND bug.priority_id = pri.priority_id\n";
				cmd.CommandText += "GROUP BY bug.program_id, bug.priority_id\n";
				cmd.CommandText += "ORDER BY bug.program_id, bug.priority_id\n";
			}
			else if (sumKubun == 11)
			{
				// 日毎
				cmd.CommandText =  "SELECT\n";
				cmd.CommandText += "    CONVERT(varchar, bug.care_date, 111) as care_date\n";
				cmd.CommandText += "   ,bug.program_id\n";
				cmd.CommandText += "   ,max(prg.program_name) as program_name\n";
				cmd.CommandText += "   ,max(prg.memo) as program_memo\n";
				cmd.CommandText += "   ,bug.priority_id\n";
				cmd.CommandText += "   ,max(pri.priority_name) as priority_name\n";
				cmd.CommandText += "   ,sum(bug.care_clocking) as man_hour\n";
				cmd.CommandText += "FROM bug, program prg, priority pri\n";
				cmd.CommandText += "WHERE bug.project_id = " + projectID + "\n";
				cmd.CommandText += "  AND bug.priority_id <> -1\n";
				cmd.CommandText += "  AND case when bug.care_clocking is null then 0 else bug.care_clocking end <> 0\n";
				cmd.CommandText += "  AND bug.project_id = prg.project_id\n";
				cmd.CommandText += "  AND bug.program_id = prg.program_id\n";
				cmd.CommandText += "  AND bug.priority_id = pri.priority_id\n";
				cmd.CommandText += "GROUP BY CONVERT(varchar, bug.care_date, 111), bug.program_id, bug.priority_id\n";
				cmd.CommandText += "ORDER BY care_date, bug.program_id, bug.priority_id\n";
			}
			else if (sumKubun == 12)
			{
				// 　　<<日毎>>
				cmd.CommandText =  "SELECT\n";
				cmd.CommandText += "    CONVERT(varchar, bug.care_date, 111) as care_date\n";
				// Cross-program totals fill program_id with 0, program_name with '' and
				// program_memo with '計', keeping the column shape of the per-program branches.
				cmd.CommandText += "   ,0  as program_id\n";
				cmd.CommandText += "   ,'' as program_name\n";
				cmd.CommandText += "   ,'計' as program_memo\n";
				cmd.CommandText += "   ,bug.priority_id\n";
				cmd.CommandText += "   ,max(pri.priority_name) as priority_name\n";
				cmd.CommandText += "   ,sum(bug.care_clocking) as man_hour\n";
				cmd.CommandText += "FROM bug, program prg, priority pri\n";
				cmd.CommandText += "WHERE bug.project_id = " + projectID + "\n";
				cmd.CommandText += "  AND bug.priority_id <> -1\n";
				cmd.CommandText += "  AND case when bug.care_clocking is null then 0 else bug.care_clocking end <> 0\n";
				cmd.CommandText += "  AND bug.project_id = prg.project_id\n";
				cmd.CommandText += "  AND bug.program_id = prg.program_id\n";
				cmd.CommandText += "  AND bug.priority_id = pri.priority_id\n";
				cmd.CommandText += "GROUP BY CONVERT(varchar, bug.care_date, 111), bug.priority_id\n";
				cmd.CommandText += "ORDER BY care_date, bug.priority_id\n";
			}
			else if (sumKubun == 21)
			{
				// 月毎
				cmd.CommandText =  "SELECT\n";
				// Taking characters 1 to 7 of the yyyy/mm/dd text leaves yyyy/mm, so bugs fall
				// into one group per month.
				cmd.CommandText += "    substring(CONVERT(varchar, bug.care_date, 111),1,7) as care_date\n";
				cmd.CommandText += "   ,bug.program_id\n";
				cmd.CommandText += "   ,max(prg.program_name) as program_name\n";
				cmd.CommandText += "   ,max(prg.memo) as program_memo\n";
				cmd.CommandText += "   ,bug.priority_id\n";
				cmd.CommandText += "   ,max(pri.priority_name) as priority_name\n";
				cmd.CommandText += "   ,sum(bug.care_clocking) as man_hour\n";
				cmd.CommandText += "FROM bug, program prg, priority pri\n";
				cmd.CommandText += "WHERE bug.project_id = " + projectID + "\n";
				cmd.CommandText += "  AND bug.priority_id <> -1\n";
				cmd.CommandText += "  AND case when bug.care_clocking is null then 0 else bug.care_clocking end <> 0\n";
				cmd.CommandText += "  AND bug.project_id = prg.project_id\n";
				cmd.CommandText += "  AND bug.program_id = prg.program_id\n";
				cmd.CommandText += "  AND bug.priority_id = pri.priority_id\n";
				cmd.CommandText += "GROUP BY substring(CONVERT(varchar, bug.care_date, 111),1,7), bug.program_id, bug.priority_id\n";
				cmd.CommandText += "ORDER BY care_date, bug.program_id, bug.priority_id\n";
			}
			else
			{
				// 　　<<月毎>>
				cmd.CommandText =  "SELECT\n";
				// This branch catches every sumKubun not matched above, so an unknown value
				// produces monthly totals across programs.
				cmd.CommandText += "    substring(CONVERT(varchar, bug.care_date, 111),1,7) as care_date\n";
				cmd.CommandText += "   ,0  as program_id\n";
				cmd.CommandText += "   ,'' as program_name\n";
				cmd.CommandText += "   ,'計' as program_memo\n";
				cmd.CommandText += "   ,bug.priority_id\n";
				cmd.CommandText += "   ,max(pri.priority_name) as priority_name\n";
				cmd.CommandText += "   ,sum(bug.care_clocking) as man_hour\n";
				cmd.CommandText += "FROM bug, program prg, priority pri\n";
				cmd.CommandText += "WHERE bug.project_id = " + projectID + "\n";
				cmd.CommandText += "  AND bug.priority_id <> -1\n";
				cmd.CommandText += "  AND case when bug.care_clocking is null then 0 else bug.care_clocking end <> 0\n";
				cmd.CommandText += "  AND bug.project_id = prg.project_id\n";
				cmd.CommandText += "  AND bug.program_id = prg.program_id\n";
				cmd.CommandText += "  AND bug.priority_id = pri.priority_id\n";
				cmd.CommandText += "GROUP BY substring(CONVERT(varchar, bug.care_date, 111),1,7), bug.priority_id\n";
				cmd.CommandText += "ORDER BY care_date, bug.priority_id\n";
			}

			return this.GetDataTable(cmd);
		}

		/// <summary>
		/// Imports a table of bug rows in one transaction. It can first wipe the target project,
		/// and it creates a project when projectID is -1. For each row it resolves the program and
		/// user names to IDs, adding missing ones, and maps priority and status names, falling back
		/// to 1. It then checks and converts the date and number fields and calls the private
		/// AddBug. A failure rolls back everything done through this transaction.
		/// </summary>
		public void ImportBug(DataTable tbl, bool overwrite,  int projectID, bool isRegistered)
		{
			SqlTransaction trans = null;
			SqlConnection connection = this.OpenConnection();

			SqlCommand cmd = new SqlCommand();

			Project      project = new Project();
			Program      program = new Program();
			User         user    = new User();
			Priority     priority= new Priority();
			Status		 status  = new Status();
			Attachment   attach  = new Attachment();
			Release		 release = new Release();

			DataRow      row;

			// These three rows are reused for every imported row. Each column that AddBug,
			// AddProgram and AddUser are given is reassigned on each pass, so no value carries
			// over from the previous row.
			DataRow      bugRow  = this.NewRow();
			DataRow      prgRow  = program.NewRow();
			DataRow      usrRow  = user.NewRow();

			// i is declared outside the try so the catch can report which source row failed.
			int i = 0;

			try 
			{
				trans = connection.BeginTransaction(System.Data.IsolationLevel.ReadUncommitted);

				// Overwrite applies only to an existing project. Deletion runs in this order:
				// attachments, bugs, programs, then releases.
				if (overwrite && projectID != -1)
				{
					attach.AllDelete(projectID, trans, connection);
					this.AllDelete(projectID, trans, connection);
					program.AllDelete(projectID, trans, connection);
					release.AllDelete(projectID, trans, connection);
				}

				if (projectID == -1)
				{
					// Creates a project with a fixed name. Its returned ID is used for all
					// imported rows.
					projectID = project.AddProject("取込_新プロジェクト", new int[]{-1}, trans, connection);
				}

				for (; i<tbl.Rows.Count; i++)
				{
					// ライセンス登録
					if (!isRegistered)
					{
						// Without registration, the import stops once the next bug number would
						// exceed 100. For example, when the project's highest bug_id is 100, the
						// next number is 101 and the loop breaks. This happens without an error,
						// and the rows already added are committed.
						if (this.GetNewBugID(projectID, trans, connection) > 100) break;
					}

					// 読込位置を変える
					row = tbl.Rows[i];
				
					// 各マスタの存在確認、無ければ新規登録（一部は強制名称）
					// →プログラムマスタ
					int programID = program.GetProgramIDByName(projectID, (string)row["program_name"], trans, connection);
					// The program is looked up by name within the target project, and -1 means it
					// was not found. A missing program is added with the row's memo, and the new
					// ID is used from then on.
					if (programID == -1)
					{
						prgRow[PrgColIndex.ProjectID] = projectID;
						prgRow[PrgColIndex.Name] = row["program_name"];
						prgRow[PrgColIndex.Memo] = row["program_memo"];
						programID = program.AddProgram(prgRow, trans, connection);
					}
					// →ユーザマスタ（発見者）
					int finderID = user.GetUserIDByName((string)row["finder"], trans, connection);
					// A missing finder is added as a user with an empty password, an empty user
					// ID, page size 10 and NewWindow "0". The carer and checker below are handled
					// the same way.
					if (finderID == -1)
					{
						usrRow[UsrColIndex.Name] = row["finder"]; //名前
						usrRow[UsrColIndex.Pass] = "";
						usrRow[UsrColIndex.ID] = ""; //ユーザID（空で自動採番）
						usrRow[UsrColIndex.PageSize] = 10;
						usrRow[UsrColIndex.NewWindow] = "0";
						finderID = user.AddUser(usrRow, trans, connection);
					}
					// →優先度
					int priorityID = priority.GetPriorityIDByName((string)row["priority_name"], trans, connection);
					if (priorityID == -1)
					{
						// An unknown priority name becomes priority 1, and an unknown status name
						// below becomes status 1. Known statuses are stored as given, unlike in
						// the public AddBug.
						priorityID = 1;
					}
					// →状態
					int statusID = status.GetStatusIDByName((string)row["status_name"], trans, connection);
					if (statusID == -1)
					{
						statusID = 1;
					}
					// →ユーザマスタ（対処者）
					int carerID = user.GetUserIDByName((string)row["carer"], trans, connection);
					if (carerID == -1)
					{
						usrRow[UsrColIndex.Name] = row["carer"]; //名前
						usrRow[UsrColIndex.Pass] = "";
						usrRow[UsrColIndex.ID] = ""; //ユーザID（空で自動採番）
						usrRow[UsrColIndex.PageSize] = 10;
						usrRow[UsrColIndex.NewWindow] = "0";
						carerID = user.AddUser(usrRow, trans, connection);
					}
					// →ユーザマスタ（確認者）
					int checkerID = user.GetUserIDByName((string)row["checker"], trans, connection);
					if (checkerID == -1)
					{
						usrRow[UsrColIndex.Name] = row["checker"]; //名前
						usrRow[UsrColIndex.Pass] = "";
						usrRow[UsrColIndex.ID] = ""; //ユーザID（空で自動採番）
						usrRow[UsrColIndex.PageSize] = 10;
						usrRow[UsrColIndex.NewWindow] = "0";
						checkerID = user.AddUser(usrRow, trans, connection);
					}
					// →確認OKフラグ
					int okFlg;
					// Only the text OK, in any letter case, counts as confirmed (1). A blank, NG
					// or any other text stores 0.
					if (row["ok_flg"].ToString().ToUpper() == "OK")
					{
						okFlg = 1;
					}
					else
					{
						okFlg = 0;
					}

					bugRow[BugColIndex.ProjectID]  = projectID;
					// IsDate accepts blanks, and MyNVL turns a blank into DBNull. An empty
					// find_date therefore reaches AddBug as null and is replaced there by the
					// current time. A non-blank value that does not parse aborts the whole import.
					if (IsDate(row["find_date"]))
					{
						bugRow[BugColIndex.FindDate]  = MyNVL(row["find_date"]);
					}
					else
					{
						throw new BugDBException(ErrorCode.FindDateIsNoDate);
					}
					bugRow[BugColIndex.ProgramID]  = programID;
					bugRow[BugColIndex.Version]  = row["version"];
					bugRow[BugColIndex.Component]  = row["component"];
					bugRow[BugColIndex.Summary]  = row["summary"];
					bugRow[BugColIndex.Detail]  = row["detail"];
					bugRow[BugColIndex.FinderID] = finderID;
					bugRow[BugColIndex.PriorityID] = priorityID;
					bugRow[BugColIndex.StatusID] = statusID;
					bugRow[BugColIndex.RelationBug] = row["relation_bug"];
					bugRow[BugColIndex.CarerID] = carerID;
					// A blank deadline, care date or check date is stored as NULL. The same IsDate
					// and MyNVL pair handles each of them, and care_clocking is handled with
					// IsNumeric.
					if (IsDate(row["deadline"]))
					{
						bugRow[BugColIndex.Deadline] = MyNVL(row["deadline"]);
					}
					else
					{
						throw new BugDBException(ErrorCode.DeadlineIsNoDate);
					}
					bugRow[BugColIndex.Cause]  = row["cause"];
					bugRow[BugColIndex.CareDetail] = row["care_detail"];
					if (IsNumeric(row["care_clocking"]))
					{
						bugRow[BugColIndex.CareClocking] = MyNVL(row["care_clocking"]);
					}
					else
					{
						throw new BugDBException(ErrorCode.ClockingIsNoNumeric);
					}
					if (IsDate(row["care_date"]))
					{
						bugRow[BugColIndex.CareDate] = MyNVL(row["care_date"]);
					}
					else
					{
						throw new BugDBException(ErrorCode.CareDateIsNoDate);
					}
					bugRow[BugColIndex.OkFlg] = okFlg;
					bugRow[BugColIndex.CheckerID] = checkerID;
					if (IsDate(row["check_date"]))
					{
						bugRow[BugColIndex.CheckDate] = MyNVL(row["check_date"]);
					}
					else
					{
						throw new BugDBException(ErrorCode.CheckDateIsNoDate);
					}
					bugRow[BugColIndex.CheckComment] = row["comment"];

					this.AddBug(bugRow, trans, connection);
				}
				trans.Commit();
			}
			catch (Exception e)
			{
				if (trans != null) trans.Rollback();
				if (e is BugDBException)
				{
					// Rethrows the BugDBException with the same error code plus the failing row's
					// bug_id, for example "bug_id=17:". i still points at that row, because the
					// loop did not advance. Any other exception is rethrown as it is.
					throw new BugDBException(((BugDBException)e).ErrorCode, "bug_id=" + tbl.Rows[i]["bug_id"].ToString() + ":");
				}
				throw e;
			}
			finally
			{
				this.CloseConnection();
			}
		}

		/// <summary>
		/// Maps any value whose text is empty to DBNull and returns everything else unchanged. A
		/// DBNull input therefore stays DBNull.
		/// </summary>
		private object MyNVL(object x)
		{
			if (x.ToString() == "")
			{
				return System.DBNull.Value;
			}
			else
			{
				return x;
			}
		}
		/// <summary>
		/// Treats empty text as valid, matching MyNVL's blank-to-null mapping. Other text is valid
		/// only if Convert.ToSingle parses it under the current culture.
		/// </summary>
		private bool IsNumeric(object x)
		{
			try
			{
				if (x.ToString() != "")
				{
					Convert.ToSingle(x.ToString());
				}
			}
			catch
			{
				return false;
			}
			return true;
		}
		/// <summary>
		/// Treats empty text as valid in the same way. Other text must parse with
		/// Convert.ToDateTime under the current culture.
		/// </summary>
		private bool IsDate(object x)
		{
			try
			{
				if (x.ToString() != "")
				{
					Convert.ToDateTime(x.ToString());
				}
			}
			catch
			{
				return false;
			}
			return true;
		}

		/// <summary>
		/// データのチェック
		/// </summary>
		/// <param name="row"></param>
		private void ValidationData(DataRow row)
		{
			// ◇プログラム→未選択禁止
			if (int.Parse(row[BugColIndex.ProgramID].ToString()) < 0)
			{
				// The checks run in order, and the first failure throws its own error code. A
				// ProgramID below 0, such as -1, means no program was chosen. An empty ProgramID
				// makes int.Parse throw a FormatException rather than a BugDBException.
				throw new BugDBException(ErrorCode.NoSelectPrg);
			}
			// ◇要約→未入力禁止
			if (row[BugColIndex.Summary].ToString().Length == 0)
			{
				throw new BugDBException(ErrorCode.NoneSummary);
			}
			// ◇対処にかかった時間→数字のみ
			try
			{
				// A blank care time passes. Any other value must convert to a single-precision
				// number, or the check fails with ClockingIsNoNumeric.
				if (row[BugColIndex.CareClocking].ToString() != "")
				{
					Convert.ToSingle(row[BugColIndex.CareClocking].ToString());
				}
			}
			catch (Exception)
			{
				throw new BugDBException(ErrorCode.ClockingIsNoNumeric); 
			}
			// ◇バージョン　16byte以下
			string wk = "";
			// Length limits are counted in bytes under code page 932, where a full-width character
			// takes 2 bytes. For example, the 16-byte version limit allows 16 ASCII characters or
			// 8 full-width ones.
			System.Text.Encoding sjisEnc = System.Text.Encoding.GetEncoding(932);
			wk = row[BugColIndex.Version].ToString();
			if (sjisEnc.GetByteCount(wk) > 16)
			{
				throw new BugDBException(ErrorCode.OverVersion);
			}
			// ◇コンポーネント　32byte以下
			wk = row[BugColIndex.Component].ToString();
			if (sjisEnc.GetByteCount(wk) > 32)
			{
				throw new BugDBException(ErrorCode.OverComponent);
			}
			// ◇要約　200byte以下
			wk = row[BugColIndex.Summary].ToString();
			if (sjisEnc.GetByteCount(wk) > 200)
			{
				throw new BugDBException(ErrorCode.OverSummary);
			}
			// ◇詳細　2000byte以下
			wk = row[BugColIndex.Detail].ToString();
			if (sjisEnc.GetByteCount(wk) > 2000)
			{
				throw new BugDBException(ErrorCode.OverDetail);
			}
			// ◇関連バグ　64byte以下
			wk = row[BugColIndex.RelationBug].ToString();
			if (sjisEnc.GetByteCount(wk) > 64)
			{
				throw new BugDBException(ErrorCode.OverRelationBug);
			}
			// ◇原因　500byte以下
			wk = row[BugColIndex.Cause].ToString();
			if (sjisEnc.GetByteCount(wk) > 500)
			{
				throw new BugDBException(ErrorCode.OverCause);
			}
			// ◇対処内容　500byte以下
			wk = row[BugColIndex.CareDetail].ToString();
			if (sjisEnc.GetByteCount(wk) > 500)
			{
				throw new BugDBException(ErrorCode.OverCareDetail);
			}
			// ◇確認時コメント　500byte以下
			wk = row[BugColIndex.CheckComment].ToString();
			if (sjisEnc.GetByteCount(wk) > 500)
			{
				throw new BugDBException(ErrorCode.OverCheckComment);
			}
		}
	}
}
