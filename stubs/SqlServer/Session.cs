// SQL Server の代替 (stand-in): 1 接続分の TDS 7.4 (MS-TDS) のやりとり。
// PRELOGIN (暗号化なし), LOGIN7, SQL バッチ, RPC sp_executesql, トランザクション要求, 接続リセットだけを扱う。
using System.Data;
using System.Net.Sockets;
using System.Text;
using Npgsql;

namespace SqlServerStandIn
{
	sealed class Session
	{
		readonly TcpClient _client;
		readonly NetworkStream _net;
		readonly NpgsqlConnection _db = new NpgsqlConnection(Program.PgConnString);
		NpgsqlTransaction _tx;
		long _txId;
		int _packetSize = 4096;
		byte _packetId;
		readonly MemoryStream _out = new MemoryStream();
		readonly BinaryWriter _w;
		// Japanese_CI_AS (LCID 0x0411, varchar は CP932)
		static readonly byte[] Collation = { 0x11, 0x04, 0xD0, 0x00, 0x00 };

		public Session(TcpClient client)
		{
			_client = client;
			_net = client.GetStream();
			_w = new BinaryWriter(_out, Encoding.Unicode);
		}

		public void Run()
		{
			try
			{
				byte type, status;
				byte[] data;
				while ((data = ReadMessage(out type, out status)) != null)
				{
					if ((status & 0x18) != 0)
						Reset((status & 0x08) != 0);
					switch (type)
					{
						case 0x12: PreLogin(); break;
						case 0x10: Login(data); break;
						case 0x01: Batch(data); break;
						case 0x03: Rpc(data); break;
						case 0x0E: TransactionManager(data); break;
						case 0x06: Done(0xFD, 0x0020, 0, -1); break;
						default: throw new NotSupportedException("TDS packet type " + type);
					}
					Flush();
				}
			}
			catch (IOException)
			{
			}
			catch (Exception e)
			{
				Console.Error.WriteLine(e);
			}
			finally
			{
				_tx?.Dispose();
				_db.Dispose();
				_client.Dispose();
			}
		}

		// パケットを読み、1 メッセージ分のデータをつなげて返す (接続が切れたら null)。
		byte[] ReadMessage(out byte type, out byte status)
		{
			MemoryStream msg = new MemoryStream();
			byte[] head = new byte[8];
			type = status = 0;
			for (bool first = true; ; first = false)
			{
				if (!ReadFull(head))
					return null;
				if (first)
				{
					type = head[0];
					status = head[1];
				}
				byte[] body = new byte[(head[2] << 8 | head[3]) - 8];
				if (!ReadFull(body))
					return null;
				msg.Write(body);
				if ((head[1] & 0x01) != 0)
					return msg.ToArray();
			}
		}

		bool ReadFull(byte[] buf)
		{
			for (int n = 0, r; n < buf.Length; n += r)
				if ((r = _net.Read(buf, n, buf.Length - n)) == 0)
					return false;
			return true;
		}

		// 書きためた応答をパケットに分けて送る。
		void Flush()
		{
			byte[] all = _out.ToArray();
			_out.SetLength(0);
			int max = _packetSize - 8, pos = 0;
			do
			{
				int len = Math.Min(max, all.Length - pos);
				byte[] packet = new byte[len + 8];
				packet[0] = 0x04;
				packet[1] = (byte)(pos + len >= all.Length ? 0x01 : 0x00);
				packet[2] = (byte)((len + 8) >> 8);
				packet[3] = (byte)(len + 8);
				packet[5] = 51;
				packet[6] = ++_packetId;
				Array.Copy(all, pos, packet, 8, len);
				_net.Write(packet);
				pos += len;
			} while (pos < all.Length);
		}

		void PreLogin()
		{
			// VERSION, ENCRYPTION (NOT_SUP), INSTOPT, THREADID, MARS と終端
			byte[] opts = { 0, 1, 2, 3, 4 };
			byte[][] vals = { new byte[] { 16, 0, 0x10, 0x00, 0, 0 }, new byte[] { 2 }, new byte[] { 0 }, new byte[4], new byte[] { 0 } };
			int offset = opts.Length * 5 + 1;
			for (int i = 0; i < opts.Length; i++)
			{
				_w.Write(opts[i]);
				WriteBE16(offset);
				WriteBE16(vals[i].Length);
				offset += vals[i].Length;
			}
			_w.Write((byte)0xFF);
			foreach (byte[] v in vals)
				_w.Write(v);
		}

		void Login(byte[] data)
		{
			_packetSize = Math.Clamp(BitConverter.ToInt32(data, 8), 512, 32767);
			_db.Open();
			EnvChange(1, Encoding.Unicode.GetBytes("jalverelbug"), Encoding.Unicode.GetBytes("master"), true);
			EnvChange(7, Collation, new byte[0], false);
			EnvChange(4, Encoding.Unicode.GetBytes(_packetSize.ToString()), Encoding.Unicode.GetBytes("4096"), true);
			// LOGINACK
			byte[] prog = Encoding.Unicode.GetBytes("Microsoft SQL Server");
			_w.Write((byte)0xAD);
			_w.Write((ushort)(1 + 4 + 1 + prog.Length + 4));
			_w.Write((byte)1);
			_w.Write(new byte[] { 0x74, 0x00, 0x00, 0x04 });
			_w.Write((byte)(prog.Length / 2));
			_w.Write(prog);
			_w.Write(new byte[] { 16, 0, 0x10, 0x00 });
			Done(0xFD, 0, 0, -1);
		}

		// 接続プールからの再利用: 残ったトランザクションを捨てて確認を返す。
		void Reset(bool rollback)
		{
			if (rollback && _tx != null)
			{
				_tx.Rollback();
				_tx = null;
			}
			EnvChange(18, new byte[0], new byte[0], false);
		}

		static int SkipHeaders(byte[] data)
		{
			return BitConverter.ToInt32(data, 0);
		}

		void Batch(byte[] data)
		{
			int p = SkipHeaders(data);
			Execute(Encoding.Unicode.GetString(data, p, data.Length - p), new List<string>(), new List<NpgsqlParameter>(), false);
		}

		// RPC: sp_executesql (@stmt, @params, 引数...) だけ
		void Rpc(byte[] data)
		{
			int p = SkipHeaders(data);
			int nameLen = BitConverter.ToUInt16(data, p);
			p += 2;
			if (nameLen == 0xFFFF)
			{
				int procId = BitConverter.ToUInt16(data, p);
				p += 2;
				if (procId != 10)
					throw new NotSupportedException("RPC proc id " + procId);
			}
			else
			{
				string proc = Encoding.Unicode.GetString(data, p, nameLen * 2);
				p += nameLen * 2;
				if (!proc.EndsWith("sp_executesql", StringComparison.OrdinalIgnoreCase))
					throw new NotSupportedException("RPC " + proc);
			}
			p += 2; // OptionFlags
			string sql = null;
			List<string> names = new List<string>();
			List<NpgsqlParameter> values = new List<NpgsqlParameter>();
			for (int index = 0; p < data.Length && data[p] != 0x80 && data[p] != 0xFF; index++)
			{
				string name = Encoding.Unicode.GetString(data, p + 1, data[p] * 2);
				p += 1 + data[p] * 2 + 1; // 名前とステータス
				NpgsqlParameter param = Values.ReadParam(data, ref p);
				if (index == 0)
					sql = (string)param.Value;
				else if (index > 1)
				{
					names.Add(name);
					values.Add(param);
				}
			}
			Execute(sql, names, values, true);
		}

		void TransactionManager(byte[] data)
		{
			int p = SkipHeaders(data);
			int request = BitConverter.ToUInt16(data, p);
			byte[] none = new byte[0];
			switch (request)
			{
				case 5: // TM_BEGIN_XACT
					IsolationLevel level = data[p + 2] switch
					{
						1 => IsolationLevel.ReadUncommitted,
						3 => IsolationLevel.RepeatableRead,
						4 => IsolationLevel.Serializable,
						5 => IsolationLevel.RepeatableRead,
						_ => IsolationLevel.ReadCommitted,
					};
					_tx = _db.BeginTransaction(level);
					EnvChange(8, BitConverter.GetBytes(++_txId), none, false);
					break;
				case 7: // TM_COMMIT_XACT
					_tx?.Commit();
					_tx = null;
					EnvChange(9, none, BitConverter.GetBytes(_txId), false);
					break;
				case 8: // TM_ROLLBACK_XACT
					_tx?.Rollback();
					_tx = null;
					EnvChange(10, none, BitConverter.GetBytes(_txId), false);
					break;
				default:
					throw new NotSupportedException("transaction request " + request);
			}
			Done(0xFD, 0, 0, -1);
		}

		// 文を PostgreSQL で実行し、結果セット・件数・エラーを TDS のトークンで返す。
		void Execute(string tsql, List<string> names, List<NpgsqlParameter> values, bool rpc)
		{
			long start = _out.Length;
			List<int> used = new List<int>();
			string sql = TSql.Statement(tsql, names, used);
			string verb = sql.TrimStart().Split(' ', '\n', '\r', '\t', '(')[0].ToUpperInvariant();
			int curCmd = verb switch { "INSERT" => 0xC3, "DELETE" => 0xC4, "UPDATE" => 0xC5, _ => 0xC1 };
			byte done = rpc ? (byte)0xFF : (byte)0xFD;
			try
			{
				using NpgsqlCommand cmd = new NpgsqlCommand(sql, _db, _tx);
				foreach (int i in used)
					cmd.Parameters.Add(values[i]);
				using NpgsqlDataReader reader = cmd.ExecuteReader();
				int more = rpc ? 0x0001 : 0;
				bool selected = false;
				long rows = 0;
				do
				{
					if (reader.FieldCount == 0)
						continue;
					if (selected)
						Done(done, 0x0011, 0xC1, rows);
					selected = true;
					rows = WriteResult(reader);
				} while (reader.NextResult());
				reader.Close();
				if (selected)
					Done(done, 0x0010 | more, 0xC1, rows);
				else
					Done(done, (reader.RecordsAffected >= 0 ? 0x0010 : 0) | more, curCmd, reader.RecordsAffected);
			}
			catch (Exception e)
			{
				_out.SetLength(start);
				string state = (e as PostgresException)?.SqlState;
				string message = (e as PostgresException)?.MessageText ?? e.Message;
				Console.Error.WriteLine(state + " " + message + "\n" + sql);
				int number = state switch
				{
					"23505" => 2627, // 一意キー違反
					"23502" => 515,  // NULL 不可
					"22001" => 8152, // 文字列が長すぎる
					"22P02" or "22007" or "22008" => 245, // 変換できない
					"42P01" => 208,  // オブジェクトがない
					"42703" => 207,  // 列がない
					"42601" => 102,  // 構文エラー
					_ => 50000,
				};
				Error(number, message);
				Done(rpc ? (byte)0xFE : (byte)0xFD, 0x0002, curCmd, -1);
				return;
			}
			if (rpc)
			{
				_w.Write((byte)0x79); // RETURNSTATUS
				_w.Write(0);
				Done(0xFE, 0, curCmd, -1);
			}
		}

		// COLMETADATA と ROW を書き、行数を返す。
		long WriteResult(NpgsqlDataReader reader)
		{
			int n = reader.FieldCount;
			Kind[] kinds = new Kind[n];
			var schema = reader.GetColumnSchema();
			_w.Write((byte)0x81);
			_w.Write((ushort)n);
			for (int i = 0; i < n; i++)
			{
				kinds[i] = Values.KindOf(reader.GetFieldType(i), schema[i].TableOID != 0);
				_w.Write(0); // UserType
				_w.Write((ushort)0x0001); // Nullable
				switch (kinds[i])
				{
					case Kind.I2: _w.Write(new byte[] { 0x26, 2 }); break;
					case Kind.I4: case Kind.I8: _w.Write(new byte[] { 0x26, 4 }); break;
					case Kind.F4: _w.Write(new byte[] { 0x6D, 4 }); break;
					case Kind.F8: _w.Write(new byte[] { 0x6D, 8 }); break;
					case Kind.Bit: _w.Write(new byte[] { 0x68, 1 }); break;
					case Kind.DateTime: _w.Write(new byte[] { 0x6F, 8 }); break;
					case Kind.Binary: _w.Write(new byte[] { 0xA5, 0xFF, 0xFF }); break;
					default: _w.Write(new byte[] { 0xE7, 0xFF, 0xFF }); _w.Write(Collation); break;
				}
				string name = reader.GetName(i) == "?column?" ? "" : reader.GetName(i);
				_w.Write((byte)name.Length);
				_w.Write(Encoding.Unicode.GetBytes(name));
			}
			long rows = 0;
			while (reader.Read())
			{
				rows++;
				_w.Write((byte)0xD1);
				for (int i = 0; i < n; i++)
					Values.Write(_w, kinds[i], reader.IsDBNull(i) ? null : reader.GetValue(i));
			}
			return rows;
		}

		void Done(byte token, int status, int curCmd, long rows)
		{
			_w.Write(token);
			_w.Write((ushort)status);
			_w.Write((ushort)curCmd);
			_w.Write(rows < 0 ? 0L : rows);
		}

		void Error(int number, string message)
		{
			byte[] msg = Encoding.Unicode.GetBytes(message);
			byte[] server = Encoding.Unicode.GetBytes("127.0.0.1");
			_w.Write((byte)0xAA);
			_w.Write((ushort)(4 + 1 + 1 + 2 + msg.Length + 1 + server.Length + 1 + 4));
			_w.Write(number);
			_w.Write((byte)1); // State
			_w.Write((byte)(number == 2627 ? 14 : 16)); // Class
			_w.Write((ushort)(msg.Length / 2));
			_w.Write(msg);
			_w.Write((byte)(server.Length / 2));
			_w.Write(server);
			_w.Write((byte)0); // ProcName
			_w.Write(1); // LineNumber
		}

		// ENVCHANGE: 文字列 (chars=true, 長さは文字数) か バイト列
		void EnvChange(byte type, byte[] newValue, byte[] oldValue, bool chars)
		{
			_w.Write((byte)0xE3);
			_w.Write((ushort)(1 + 1 + newValue.Length + 1 + oldValue.Length));
			_w.Write(type);
			_w.Write((byte)(chars ? newValue.Length / 2 : newValue.Length));
			_w.Write(newValue);
			_w.Write((byte)(chars ? oldValue.Length / 2 : oldValue.Length));
			_w.Write(oldValue);
		}

		void WriteBE16(int v)
		{
			_w.Write((byte)(v >> 8));
			_w.Write((byte)v);
		}
	}
}
