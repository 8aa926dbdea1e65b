// SQL Server の代替 (stand-in): TDS の値 (RPC の引数と結果の列) と PostgreSQL の値の変換。
using System.Text;
using Npgsql;
using NpgsqlTypes;

namespace SqlServerStandIn
{
	// 結果の列を TDS で送るときの型
	enum Kind { I2, I4, I8, F4, F8, Bit, DateTime, Binary, String }

	static class Values
	{
		static readonly DateTime Base = new DateTime(1900, 1, 1);

		// RPC の引数 1 つ (TYPE_INFO と値) を読む。文字列は型なし (Unknown) で渡し、変換は PostgreSQL に任せる。
		public static NpgsqlParameter ReadParam(byte[] d, ref int p)
		{
			byte type = d[p++];
			switch (type)
			{
				case 0x26: case 0x6D: case 0x6F: case 0x68: // INTN FLTN DATETIMN BITN
				{
					int max = d[p++], len = d[p++];
					NpgsqlParameter r = Fixed(type, len == 0 ? max : len, len == 0 ? null : d, p);
					p += len;
					return r;
				}
				case 0x30: case 0x34: case 0x38: case 0x7F: case 0x3B: case 0x3E: case 0x3D: case 0x32: // 固定長
				{
					int len = type switch { 0x30 or 0x32 => 1, 0x34 => 2, 0x38 or 0x3B => 4, _ => 8 };
					NpgsqlParameter r = Fixed(type, len, d, p);
					p += len;
					return r;
				}
				case 0xA7: case 0xAF: case 0xE7: case 0xEF: // (N)VARCHAR (N)CHAR
				case 0xA5: case 0xAD: // VARBINARY BINARY
				{
					int max = BitConverter.ToUInt16(d, p);
					p += 2;
					bool text = type != 0xA5 && type != 0xAD;
					int lcid = text ? BitConverter.ToInt32(d, p) & 0xFFFFF : 0;
					if (text)
						p += 5;
					byte[] bytes;
					if (max == 0xFFFF)
						bytes = ReadPlp(d, ref p);
					else
					{
						int len = BitConverter.ToUInt16(d, p);
						p += 2;
						bytes = len == 0xFFFF ? null : d.AsSpan(p, len).ToArray();
						if (bytes != null)
							p += len;
					}
					return Bytes(type, lcid, bytes);
				}
				case 0x22: case 0x23: case 0x63: // IMAGE TEXT NTEXT
				{
					p += 4;
					int lcid = 0;
					if (type != 0x22)
					{
						lcid = BitConverter.ToInt32(d, p) & 0xFFFFF;
						p += 5;
					}
					int len = BitConverter.ToInt32(d, p);
					p += 4;
					byte[] bytes = len == -1 ? null : d.AsSpan(p, len).ToArray();
					if (bytes != null)
						p += len;
					return Bytes(type == 0x22 ? (byte)0xA5 : type == 0x63 ? (byte)0xE7 : (byte)0xA7, lcid, bytes);
				}
				default:
					throw new NotSupportedException("parameter type 0x" + type.ToString("X2"));
			}
		}

		static NpgsqlParameter Fixed(byte type, int len, byte[] d, int p)
		{
			switch (type)
			{
				case 0x26: case 0x30: case 0x34: case 0x38: case 0x7F: case 0x68: case 0x32:
					if (type == 0x68 || type == 0x32 || type == 0x30 || len == 1)
						return P(NpgsqlDbType.Smallint, d == null ? null : (short)d[p]);
					if (len == 2)
						return P(NpgsqlDbType.Smallint, d == null ? null : BitConverter.ToInt16(d, p));
					if (len == 4)
						return P(NpgsqlDbType.Integer, d == null ? null : BitConverter.ToInt32(d, p));
					return P(NpgsqlDbType.Bigint, d == null ? null : BitConverter.ToInt64(d, p));
				case 0x6D: case 0x3B: case 0x3E:
					if (len == 4)
						return P(NpgsqlDbType.Real, d == null ? null : BitConverter.ToSingle(d, p));
					return P(NpgsqlDbType.Double, d == null ? null : BitConverter.ToDouble(d, p));
				default: // DATETIMN DATETIME
					if (d == null)
						return P(NpgsqlDbType.Timestamp, null);
					if (len == 4)
						return P(NpgsqlDbType.Timestamp, Base.AddDays(BitConverter.ToUInt16(d, p)).AddMinutes(BitConverter.ToUInt16(d, p + 2)));
					return P(NpgsqlDbType.Timestamp, Base.AddDays(BitConverter.ToInt32(d, p))
						.AddMilliseconds(Math.Round(BitConverter.ToUInt32(d, p + 4) * 10 / 3.0)));
			}
		}

		static NpgsqlParameter Bytes(byte type, int lcid, byte[] bytes)
		{
			if (type == 0xA5 || type == 0xAD)
				return P(NpgsqlDbType.Bytea, bytes);
			Encoding enc = type == 0xE7 || type == 0xEF ? Encoding.Unicode : Encoding.GetEncoding(lcid == 0x0411 ? 932 : 1252);
			return P(NpgsqlDbType.Unknown, bytes == null ? null : enc.GetString(bytes));
		}

		static NpgsqlParameter P(NpgsqlDbType type, object value)
		{
			return new NpgsqlParameter { NpgsqlDbType = type, Value = value ?? DBNull.Value };
		}

		static byte[] ReadPlp(byte[] d, ref int p)
		{
			ulong total = BitConverter.ToUInt64(d, p);
			p += 8;
			if (total == ulong.MaxValue)
				return null;
			MemoryStream m = new MemoryStream();
			for (int len; (len = BitConverter.ToInt32(d, p)) != 0; p += len)
			{
				p += 4;
				m.Write(d, p, len);
			}
			p += 4;
			return m.ToArray();
		}

		// 結果の列の型。count(*) などの bigint は int (SQL Server と同じ)、計算した real (sum) は float。
		public static Kind KindOf(Type t, bool tableColumn)
		{
			if (t == typeof(short)) return Kind.I2;
			if (t == typeof(int)) return Kind.I4;
			if (t == typeof(long)) return Kind.I8;
			if (t == typeof(float)) return tableColumn ? Kind.F4 : Kind.F8;
			if (t == typeof(double) || t == typeof(decimal)) return Kind.F8;
			if (t == typeof(bool)) return Kind.Bit;
			if (t == typeof(DateTime) || t == typeof(DateOnly)) return Kind.DateTime;
			if (t == typeof(byte[])) return Kind.Binary;
			return Kind.String;
		}

		public static void Write(BinaryWriter w, Kind kind, object v)
		{
			if (v == null)
			{
				if (kind == Kind.Binary || kind == Kind.String)
					w.Write(ulong.MaxValue);
				else
					w.Write((byte)0);
				return;
			}
			switch (kind)
			{
				case Kind.I2: w.Write((byte)2); w.Write(Convert.ToInt16(v)); break;
				case Kind.I4: case Kind.I8: w.Write((byte)4); w.Write(Convert.ToInt32(v)); break;
				case Kind.F4: w.Write((byte)4); w.Write(Convert.ToSingle(v)); break;
				case Kind.F8: w.Write((byte)8); w.Write(Convert.ToDouble(v)); break;
				case Kind.Bit: w.Write((byte)1); w.Write((byte)((bool)v ? 1 : 0)); break;
				case Kind.DateTime:
				{
					DateTime t = v is DateOnly date ? date.ToDateTime(TimeOnly.MinValue) : (DateTime)v;
					int days = (t.Date - Base).Days;
					long ticks = (long)Math.Round(t.TimeOfDay.TotalMilliseconds * 0.3);
					if (ticks >= 300L * 86400)
					{
						days++;
						ticks = 0;
					}
					w.Write((byte)8);
					w.Write(days);
					w.Write((uint)ticks);
					break;
				}
				case Kind.Binary: WritePlp(w, (byte[])v); break;
				default: WritePlp(w, Encoding.Unicode.GetBytes(Convert.ToString(v, System.Globalization.CultureInfo.InvariantCulture))); break;
			}
		}

		static void WritePlp(BinaryWriter w, byte[] data)
		{
			w.Write((ulong)data.Length);
			if (data.Length > 0)
			{
				w.Write(data.Length);
				w.Write(data);
			}
			w.Write(0);
		}
	}
}
