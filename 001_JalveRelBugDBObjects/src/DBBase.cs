/*
 * Serves as the base for the table classes, with each instance wrapping one SqlConnection whose
 * string comes from the "Database" app setting, read once by the static constructor.
 * OpenConnection and CloseConnection keep a nesting count, so a method holding the connection can
 * call helpers that open and close it again, and only the outermost close shuts it. GetDataTable
 * and GetBLOBData run a command on its own connection if that is already open. Otherwise they
 * attach the instance connection for the call and detach it afterwards.
 */
#region usingステートメント
using System;
using System.Data;
using System.Data.SqlClient;
using System.Configuration;
using System.IO;
#endregion

namespace JalveRel.BugDBObjects
{
	/// <summary>データベース操作の基底クラスです。</summary>
	public class DBBase
	{
		private const string _dsKey = "Database";
		/// <summary>DBへの接続文字列。</summary>
		public static string DefaultConString = "";
		/// <summary>DBBaseオブジェクトの初期化処理をおこないます。</summary>
		static DBBase()
		{
			DefaultConString = ConfigurationSettings.AppSettings[_dsKey];
		}

		private SqlConnection _connection = new SqlConnection();
		private	int	_openCount = 0;

		/// <summary>DBBaseクラスのデフォルトコンストラクタです。</summary>
		public DBBase()
		{
			_connection.ConnectionString = DefaultConString;
		}

		/// <summary>データベースおよびデータベースへのデータ ソースについて記述している文字列。</summary>
		public string ConnectionString
		{
			get {return _connection.ConnectionString;}
			set {_connection.ConnectionString = value;}
		}

		/// <summary>データベースへの接続を行います。</summary>
		public SqlConnection OpenConnection()
		{
			if ((this._openCount == 0) && (this._connection.State != ConnectionState.Open))
			{
				this._connection.Open();
			}
			this._openCount++;
			return this._connection;
		}

		/// <summary>データベースとの接続を切ります。</summary>
		public void CloseConnection()
		{
			// Example: two opens give a count of 2; the first close drops it to 1 and keeps the
			// connection open, and the second closes it and resets the count to 0.
			if (this._openCount == 1 && this._connection.State == ConnectionState.Open)
			{
				this._connection.Close();
			}
			if (this._openCount > 1)
			{
				this._openCount--;
				return;
			}
			this._openCount = 0;
		}

		/// <summary>SQL文を実行しDataTableを生成して返す。</summary>
		protected DataTable GetDataTable(SqlCommand command)
		{
			if (command == null)
				throw new ArgumentNullException("command");

			DataTable table = new DataTable();
			SqlDataAdapter SqlDa = new SqlDataAdapter();

			// A command already bound to an open connection, such as one the caller opened, runs
			// as is and stays bound.
			bool connected = command.Connection != null && command.Connection.State == ConnectionState.Open;

			try
			{
				if (! connected)
				{
					OpenConnection();
					command.Connection = this._connection;
				}

				SqlDa.SelectCommand = command;
				SqlDa.Fill(table);
			}
			finally
			{
				if (! connected)
				{
					CloseConnection();
					command.Connection = null;
				}
			}
			return table;
		}

		/// <summary>SQL文を実行しBLOBデータをファイルに書き出す。</summary>
		protected void GetBLOBData(SqlCommand command, string fileName)
		{
			if (command == null)
				throw new ArgumentNullException("command");

			bool connected = command.Connection != null && command.Connection.State == ConnectionState.Open;

			try
			{
				if (! connected)
				{
					OpenConnection();
					command.Connection = this._connection;
				}

				SqlDataReader reader = command.ExecuteReader(CommandBehavior.SequentialAccess);
				int COPYBUFFER = 1000;
				byte[] barrBuffer = new byte[COPYBUFFER];
				while (reader.Read())
				{
					// FileMode.Create truncates, so with several matching rows the file holds only
					// the last row's data.
					FileStream fs = new FileStream(fileName, FileMode.Create, FileAccess.Write);
					BinaryWriter bw= new BinaryWriter(fs);

					long startIndex, readBytes = 0;

					startIndex = reader.GetBytes(0, readBytes, barrBuffer, 0, COPYBUFFER);
					// A short chunk ends the loop. Example: 2500 bytes gives chunks of 1000, 1000,
					// then 500 written by the final Write; exactly 2000 bytes ends with a 0-byte
					// read.
					while (startIndex == COPYBUFFER)
					{
						bw.Write(barrBuffer);
						bw.Flush();
						readBytes += COPYBUFFER;
						startIndex = reader.GetBytes(0, readBytes, barrBuffer, 0, COPYBUFFER);
					}
					bw.Write(barrBuffer, 0, (int)startIndex);
					bw.Flush();
					bw.Close();
					fs.Close();
				}
				reader.Close();
			}
			finally
			{
				if (! connected)
				{
					CloseConnection();
					command.Connection = null;
				}
			}
		}
	}
}
