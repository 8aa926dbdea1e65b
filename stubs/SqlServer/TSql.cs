// SQL Server の代替 (stand-in): このコードが送る T-SQL だけを PostgreSQL 用に読み替える。
using System.Text;
using System.Text.RegularExpressions;

namespace SqlServerStandIn
{
	static class TSql
	{
		const RegexOptions IC = RegexOptions.IgnoreCase;
		static readonly Regex Types = new Regex(@"^(INT|INTEGER|SMALLINT|BIGINT|N?VARCHAR|N?CHAR|DATETIME|REAL|FLOAT|TEXT|DECIMAL|NUMERIC)$", IC);

		// 1 文。パラメータ @名前 は使われた順に $1, $2 ... にする (used: $n の names での位置)。
		// SQL Server は使われない引数を無視するので、それは PostgreSQL に渡さない。
		public static string Statement(string sql, List<string> names, List<int> used)
		{
			List<string> lits = new List<string>();
			string s = Mask(sql, lits);
			s = Regex.Replace(s, @"@\w+", m =>
			{
				int i = names.FindIndex(n => string.Equals(n, m.Value, StringComparison.OrdinalIgnoreCase));
				if (i < 0)
					return m.Value;
				if (!used.Contains(i))
					used.Add(i);
				return "$" + (used.IndexOf(i) + 1);
			});
			// 別名の大文字小文字を残す (bug_id as ID)
			s = Regex.Replace(s, @"\bAS\s+([A-Za-z_]\w*)", m => m.Groups[1].Value.Any(char.IsUpper) && !Types.IsMatch(m.Groups[1].Value)
				? m.Value.Substring(0, m.Value.Length - m.Groups[1].Length) + "\"" + m.Groups[1].Value + "\"" : m.Value, IC);
			s = Regex.Replace(s, @"GETDATE\s*\(\s*\)\s*-\s*(\d+)", m => "(LOCALTIMESTAMP - interval '1 day' * " + m.Groups[1].Value + ")", IC);
			s = Regex.Replace(s, @"GETDATE\s*\(\s*\)", "LOCALTIMESTAMP", IC);
			s = Calls(s, "CONVERT", a => a.Count == 3 && a[2].Trim() == "111"
				? "to_char(" + a[1] + ", 'YYYY/MM/DD')"
				: "CAST(" + a[1] + " AS " + a[0] + ")");
			s = Calls(s, "LEN", a => "length(rtrim(" + a[0] + "))");
			s = Regex.Replace(s, @"^(\s*)DELETE\s+(?!FROM\b)", "$1DELETE FROM ", IC);
			// SQL Server の既定の照合順序は大文字小文字を区別しない
			s = Regex.Replace(s, @"\bLIKE\b", "ILIKE", IC);
			// 文字列リテラルの隣の + は文字列の連結
			s = Regex.Replace(s, "(\x01\\d+\x01)\\s*\\+", "$1 ||");
			s = Regex.Replace(s, "\\+(\\s*\x01\\d+\x01)", "||$1");
			return Unmask(s, lits);
		}

		// スキーマのスクリプトを PostgreSQL の文にする (違うのは型の名前だけ)。
		public static string Script(string script)
		{
			List<string> lits = new List<string>();
			string s = Mask(script, lits);
			s = Regex.Replace(s, @"\bdatetime\b", "timestamp", IC);
			s = Regex.Replace(s, @"\bimage\b", "bytea", IC);
			return Unmask(s, lits);
		}

		// 文字列リテラルを \x01番号\x01 に置き換えて隠す (N'...' の N は落とす)。
		static string Mask(string sql, List<string> lits)
		{
			StringBuilder sb = new StringBuilder();
			for (int i = 0; i < sql.Length; i++)
			{
				if (sql[i] != '\'')
				{
					sb.Append(sql[i]);
					continue;
				}
				int j = i + 1;
				while (j < sql.Length && !(sql[j] == '\'' && (j + 1 >= sql.Length || sql[j + 1] != '\'')))
					j += sql[j] == '\'' ? 2 : 1;
				if (sb.Length > 0 && char.ToUpperInvariant(sb[sb.Length - 1]) == 'N' && (sb.Length == 1 || !char.IsLetterOrDigit(sb[sb.Length - 2]) && sb[sb.Length - 2] != '_'))
					sb.Length--;
				lits.Add(sql.Substring(i, Math.Min(j, sql.Length - 1) - i + 1));
				sb.Append('\x01').Append(lits.Count - 1).Append('\x01');
				i = j;
			}
			return sb.ToString();
		}

		static string Unmask(string s, List<string> lits)
		{
			return Regex.Replace(s, "\x01(\\d+)\x01", m => lits[int.Parse(m.Groups[1].Value)]);
		}

		// 関数呼び出し name(引数, ...) を置き換える (引数の中も先に置き換える)。
		static string Calls(string s, string name, Func<List<string>, string> replace)
		{
			Regex re = new Regex(@"\b" + name + @"\s*\(", IC);
			int from = 0;
			Match m;
			while ((m = re.Match(s, from)).Success)
			{
				List<string> args = new List<string>();
				int depth = 0, start = m.Index + m.Length, i = start;
				for (; i < s.Length; i++)
				{
					if (s[i] == '(')
						depth++;
					else if (s[i] == ')' && depth-- == 0)
						break;
					else if (s[i] == ',' && depth == 0)
					{
						args.Add(Calls(s.Substring(start, i - start), name, replace));
						start = i + 1;
					}
				}
				if (i >= s.Length)
					break;
				args.Add(Calls(s.Substring(start, i - start), name, replace));
				string rep = replace(args);
				s = s.Substring(0, m.Index) + rep + s.Substring(i + 1);
				from = m.Index + rep.Length;
			}
			return s;
		}
	}
}
