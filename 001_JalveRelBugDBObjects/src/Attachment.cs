/*
 * Adds, lists, exports and deletes attachment rows for a project's bugs, taking row positions from
 * AttachColIndex. AddAttachment reads each file named in a DataTable's FileName column and inserts
 * its bytes in one transaction, numbering them upward from GetNewSeqNo. GetAttachment returns
 * stored rows with file_name null. DeleteAttachment treats a non-empty FileName as a local file to
 * delete rather than a database row.
 */
#region usingステートメント
using System;
using System.Data;
using System.Data.SqlClient;
using System.IO;
#endregion

namespace JalveRel.BugDBObjects
{
	/// <summary>添付ファイルテーブルのデータ操作クラス</summary>
	public class Attachment : DBBase
	{
		/// <summary>添付ファイルの追加</summary>
		/// <param name="tbl">添付ファイルネームスペースのデータ</param>
		public void AddAttachment(DataTable tbl)
		{
			if (tbl.Rows.Count <= 0)
				return;

			SqlCommand command = new SqlCommand();
			SqlTransaction trans = null;
			SqlConnection connection = OpenConnection();

			try 
			{
				// All rows are numbered under the first row's project and bug. This runs on the
				// instance connection, which the open count keeps open, and comes before
				// BeginTransaction because GetDataTable does not attach the transaction that
				// SqlClient requires once one is pending on the connection.
				int newSeqNo = GetNewSeqNo(Int32.Parse(tbl.Rows[0][AttachColIndex.ProjectID].ToString()),
					Int32.Parse(tbl.Rows[0][AttachColIndex.BugID].ToString()));

				trans = connection.BeginTransaction(IsolationLevel.ReadCommitted);

				command.CommandText = "INSERT INTO attachment(project_id, bug_id, seq_no, attachment_name, attachment_type, attachment)\n";
				command.CommandText += "VALUES (@ProjectID, @BugID, @SeqNo, @AttachmentName, @AttachmentType, @Attachment)\n";

				command.Connection = connection;
				command.Transaction = trans;

				command.Parameters.Add("@ProjectID", SqlDbType.SmallInt);
				command.Parameters.Add("@BugID", SqlDbType.Int);
				command.Parameters.Add("@SeqNo", SqlDbType.SmallInt);
				command.Parameters.Add("@AttachmentName", SqlDbType.VarChar);
				command.Parameters.Add("@AttachmentType", SqlDbType.VarChar);
				command.Parameters.Add("@Attachment", SqlDbType.Image);

				int index = 0;

				for (int i = 0; i < tbl.Rows.Count; i++)
				{
					// Rows with an empty FileName are skipped and do not use a number, since index
					// advances only on insert. Example: with a stored maximum of 3 and files in
					// rows 0 and 2 only, those rows get seq_no 4 and 5.
					if (tbl.Rows[i][AttachColIndex.FileName].ToString() != "")
					{
						// バイナリで開く
						FileStream fs = File.OpenRead(tbl.Rows[i][AttachColIndex.FileName].ToString());
						BinaryReader br = new BinaryReader(fs);
						byte[] attachment = br.ReadBytes((int)fs.Length);
						br.Close();
						fs.Close();

						command.Parameters["@ProjectID"].Value = tbl.Rows[i][AttachColIndex.ProjectID];
						command.Parameters["@BugID"].Value = tbl.Rows[i][AttachColIndex.BugID];
						command.Parameters["@SeqNo"].Value = newSeqNo + index;
						command.Parameters["@AttachmentName"].Value = tbl.Rows[i][AttachColIndex.AttachmentName];
						command.Parameters["@AttachmentType"].Value = tbl.Rows[i][AttachColIndex.AttachmentType];
						command.Parameters["@Attachment"].Value = attachment;
						index++;
						// A zero row count throws, and the catch turns that into a rollback of
						// every insert made so far.
						if (command.ExecuteNonQuery() == 0)
							throw new BugDBException(ErrorCode.InsertAttachment);
					}
				}
				trans.Commit();
			}
			catch (Exception ex)
			{
				// trans is still null when parsing or GetNewSeqNo fails, so there is nothing to
				// roll back.
				if (trans != null)  
					trans.Rollback();
				throw ex;
			}
			finally
			{
				// Balances the OpenConnection at the top on both the commit and the rollback path.
				CloseConnection();
			}
		}

		/// <summary>次の添付ファイルの番号を求める。</summary>
		private int GetNewSeqNo(int projectID, int bugID)
		{
			SqlCommand command = new SqlCommand();

			// CASE turns a bug with no attachments into 0, so its first attachment becomes 1.
			command.CommandText = "SELECT CASE WHEN max(seq_no) is null THEN 0 ELSE max(seq_no) END FROM attachment\n";
			command.CommandText += "WHERE project_id = "+projectID+"\n";
			command.CommandText += "  AND bug_id = "+bugID+"\n";

			DataTable tbl = GetDataTable(command);

			DataRow row = tbl.Rows[0];
			int newSeqNo = int.Parse(row[0].ToString());
			return ++newSeqNo;
		}

		/// <summary>添付ファイルの一覧を取得する</summary>
		public DataTable GetAttachment(int projectID, int bugID)
		{
			SqlCommand command = new SqlCommand();

			// null as file_name keeps the AttachColIndex order; DBNull.ToString gives an empty
			// FileName, which DeleteAttachment reads as a database row.
			command.CommandText = "SELECT project_id, bug_id, seq_no, attachment_name, attachment_type, null as file_name, attachment\n";
			command.CommandText += "FROM attachment\n";
			command.CommandText += "WHERE project_id = "+projectID+"\n";
			command.CommandText += "  AND bug_id =" + bugID + "\n";

			DataTable tbl = GetDataTable(command);

            return tbl;
		}

		/// <summary>添付ファイルを削除する</summary>
		public void DeleteAttachment(DataRow row)
		{
			SqlTransaction trans = null;
			SqlConnection connection = OpenConnection();
			SqlCommand command = new SqlCommand();

			try 
			{
				if (row[AttachColIndex.FileName].ToString() != "")
				{
					File.Delete(row[AttachColIndex.FileName].ToString());
				}
				else
				{
					trans = connection.BeginTransaction(IsolationLevel.ReadCommitted);

					command.CommandText = "DELETE attachment\n";
					command.CommandText += "WHERE project_id = " + row[AttachColIndex.ProjectID].ToString() + "\n";
					command.CommandText += "  AND bug_id = " + row[AttachColIndex.BugID].ToString() + "\n";
					command.CommandText += "  AND seq_no = " + row[AttachColIndex.SeqNo].ToString() + "\n";

					command.Connection = connection;
					command.Transaction = trans;

					// クエリーの実行
					if (command.ExecuteNonQuery() == 0)
						throw new BugDBException(ErrorCode.DeleteUser);
					// Commit is reached only when at least one row was deleted; otherwise the
					// catch rolls back.
					trans.Commit();
				}
			}
			catch (Exception ex)
			{
				// エラー時ロールバックを行う。
				if (trans != null) 
					trans.Rollback();
				// 呼び出し元にエラーをスロー。
				throw ex;
			}
			finally
			{
				CloseConnection();
			}
		}

		/// <summary>プロジェクトの添付ファイルをすべて削除する</summary>
		public void AllDelete(int projectID, SqlTransaction trans, SqlConnection connection)
		{
			// Uses the caller's connection and transaction and never opens or closes anything, so
			// commit, rollback and closing stay with the caller.
			SqlCommand command = new SqlCommand();

			try 
			{
				// 添付ファイルの削除
				command.CommandText = "DELETE attachment WHERE project_id = " + projectID + "\n";
				command.Connection = connection;
				command.Transaction = trans;
				command.ExecuteNonQuery();
			}
			catch (Exception ex)
			{
				throw ex;
			}
		}

		/// <summary>添付ファイルの内容をファイルに書き出す</summary>
		public void GetAttachFile(int projectID, int bugID, string attName, string fileName)
		{
			SqlCommand command = new SqlCommand();

			command.CommandText = "SELECT attachment FROM attachment\n";
			command.CommandText += "WHERE project_id = " + projectID + "\n";
			command.CommandText += "  AND bug_id = " + bugID + "\n";
			command.CommandText += "  AND attachment_name = @AttachmentName\n";

			command.Parameters.Add("@AttachmentName", SqlDbType.VarChar);
			// A null name is matched as an empty string.
			command.Parameters["@AttachmentName"].Value = (attName == null) ? "" : attName;

			// GetBLOBData recreates fileName for each matching row.
			GetBLOBData(command, fileName);
		}

		/// <summary>添付ファイルテーブルの行クラスを取得する</summary>
		public DataRow NewRow()
		{
			DataTable tbl = new DataTable();
			AddColumns(tbl);
			// The row follows the AddColumns schema but is not added to its table.
			return tbl.NewRow();
		}

		/// <summary>添付ファイルテーブルの列定義を行う</summary>
		public void AddColumns(DataTable table)
		{
			// Column order matches AttachColIndex positions 0 to 6.
			table.Columns.Add("ProjectID", System.Type.GetType("System.Int16"));
			table.Columns.Add("BugID", System.Type.GetType("System.Int32"));
			table.Columns.Add("SeqNo", System.Type.GetType("System.Int16"));
			table.Columns.Add("AttachmentName", System.Type.GetType("System.String"));
			table.Columns.Add("AttachmentType", System.Type.GetType("System.String"));
			table.Columns.Add("FileName", System.Type.GetType("System.String"));
			table.Columns.Add("Attachment", System.Type.GetType("System.Byte"));
		}
	}
}
