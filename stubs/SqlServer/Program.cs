// SQL Server の代替 (stand-in)。本物の SQL Server ではない。
// 127.0.0.1 で TDS を話し、受け取った T-SQL を PostgreSQL 用に読み替えて Npgsql で実行させる。
// 使い方: dotnet SqlServer.dll ポート番号 [schema.sql]
using System.Net;
using System.Net.Sockets;
using System.Text;
using Npgsql;

namespace SqlServerStandIn
{
	static class Program
	{
		public const string PgConnString = "Host=127.0.0.1;Port=54329;Username=postgres;Database=jalverelbug";

		static void Main(string[] args)
		{
			Encoding.RegisterProvider(CodePagesEncodingProvider.Instance);
			int port = int.Parse(args[0]);
			InitDatabase(args.Length > 1 ? args[1] : null);

			TcpListener listener = new TcpListener(IPAddress.Loopback, port);
			listener.Start();
			Console.WriteLine("SQL Server stand-in listening on 127.0.0.1:" + port);
			while (true)
			{
				TcpClient client = listener.AcceptTcpClient();
				client.NoDelay = true;
				new Thread(() => new Session(client).Run()) { IsBackground = true }.Start();
			}
		}

		// 空のデータベースならスキーマを作る。char = int の比較 (bug.ok_flg = 1) 用の演算子も作る。
		static void InitDatabase(string schemaPath)
		{
			using NpgsqlConnection conn = new NpgsqlConnection(PgConnString);
			conn.Open();
			Run(conn, "CREATE OR REPLACE FUNCTION tds_bpchar_eq_int4(bpchar, int4) RETURNS boolean LANGUAGE sql IMMUTABLE AS 'SELECT $1::text = $2::text'");
			Run(conn, "DO $$ BEGIN IF NOT EXISTS (SELECT 1 FROM pg_operator WHERE oprname = '=' AND oprleft = 'bpchar'::regtype AND oprright = 'int4'::regtype) THEN "
				+ "CREATE OPERATOR = (LEFTARG = bpchar, RIGHTARG = int4, FUNCTION = tds_bpchar_eq_int4); END IF; END $$");

			using NpgsqlCommand count = new NpgsqlCommand("SELECT count(*) FROM information_schema.tables WHERE table_schema = 'public'", conn);
			if (schemaPath == null || (long)count.ExecuteScalar() > 0)
				return;
			using NpgsqlTransaction tx = conn.BeginTransaction();
			Run(conn, TSql.Script(File.ReadAllText(schemaPath)));
			tx.Commit();
			Console.WriteLine("schema created from " + schemaPath);
		}

		static void Run(NpgsqlConnection conn, string sql)
		{
			try
			{
				using NpgsqlCommand cmd = new NpgsqlCommand(sql, conn);
				cmd.ExecuteNonQuery();
			}
			catch (PostgresException e)
			{
				throw new Exception(e.MessageText + "\n" + sql, e);
			}
		}
	}
}
