/*
 * Drives the site's release, release-log, bug-graph, man-hour summary, option and import pages
 * over HTTP and checks both the returned HTML and data read back through the BugDBObjects classes.
 * Each test instance builds its own user, project and signed-in client in the constructor, so the
 * fields carry no bugs or programs between tests. Bugs are written directly with Bug.AddBug, plus
 * Bug.UpdateBug when a care date is given. Pages are then moved through postbacks sent by
 * SiteClient. The helpers Change, Tick, ListedIds and GridRows parse c.Html, so they must run
 * after the page they read has been fetched.
 */
using System;
using System.Data;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Text.RegularExpressions;
using JalveRel.BugDBObjects;
using Xunit;

namespace JalveRel.Tests
{
	// リリース登録・リリース履歴・バグ曲線・工数集計・オプション・インポートを、起動済みのサイトに
	// HTTP で通すテスト。プロジェクト・プログラム・バグはライブラリで作り、ページはそれぞれのポストバックで操作する。
	public class ReleasePagesTests
	{
		static ReleasePagesTests()
		{
			Lib.UseStandIn();
		}

		// テストごとに、新しいユーザー（一覧表示項目 1,2,3、10 行）を参加させたプロジェクトへサインインしておく。
		readonly int prj;
		/// <summary>
		/// The id embeds the result of Lib.Tag() and is reused for sign-in, the password check and
		/// the user lookup in the options test.
		/// </summary>
		readonly string id = "r" + Lib.Tag();
		readonly SiteClient c = new SiteClient();

		public ReleasePagesTests()
		{
			// The user must exist before the project that includes it. SignIn then selects that
			// project, so every page opened later acts on prj.
			prj = Lib.NewProject(Lib.NewUser("リリース", 1, id));
			c.SignIn(id, "pw", prj.ToString());
		}

		/// <summary>
		/// Fills a row from Lib.BugRow and overrides some columns. Without a care date the bug is
		/// only inserted. With one, hours and care date are set before the insert, and the row is
		/// then updated with further column values, so a cared bug passes through both AddBug and
		/// UpdateBug.
		/// </summary>
		void AddBug(int prg, string summary, DateTime found, DateTime? cared = null, int priority = 1, float hours = 0)
		{
			DataRow r = Lib.BugRow(prj, prg, summary);
			r[2] = found;
			r[14] = priority;
			if (cared != null)
			{
				r[21] = hours;
				r[22] = cared.Value;
			}
			Bug b = new Bug();
			// The value returned by AddBug is written into the row so that the UpdateBug call
			// below carries it.
			r[1] = b.AddBug(r);
			if (cared != null)
			{
				r[12] = 4;
				r[23] = "0";
				b.UpdateBug(r);
			}
		}

		// AutoPostBack のドロップダウンを選び直す（ブラウザと同じく onchange の __doPostBack で送る）
		string Change(string drp, string value)
		{
			// Checks that the select still has an onchange postback, because Fire sends the event
			// target that a browser would only send through that handler.
			Assert.Matches("<select name=\"" + drp + "\" onchange=\"[^\"]*__doPostBack", c.Html);
			return c.Fire(drp, drp, value);
		}

		// リリース履歴の、そのバージョンの行のチェックボックスの name
		string Tick(string version)
		{
			// Returns the first checkbox name whose following text, with no slash before it,
			// reaches "/ " plus the escaped version and whitespace. Returns "" when no row
			// matches, because a failed group's Value is empty.
			return Regex.Match(c.Html, "name=\"(dlstRelLog\\$ctl\\d+\\$chkSelected)\"[^>]*>[^/]*/ " + Regex.Escape(version) + "\\s").Groups[1].Value;
		}

		// バグ一覧に出ているバグ ID（ID 列のリンク）
		int[] ListedIds()
		{
			// An ID link is recognised by its HTML-encoded __doPostBack target on the first
			// control of a grid row. IDs are returned in page order.
			return Regex.Matches(c.Html, @"__doPostBack\(&#39;dgrdBugList\$ctl\d+\$ctl00&#39;,&#39;&#39;\)""[^>]*>(\d+)</a>")
				.Cast<Match>().Select(m => int.Parse(m.Groups[1].Value)).ToArray();
		}

		[Fact]
		public void NewReleaseForProgramAndProjectShownInReleaseLog()
		{
			int prg = Lib.NewProgram(prj, "本体");
			string tag = Lib.Tag();

			c.Get("Secret/NewRelease.aspx");
			Assert.Contains("バージョンを入力してください。", c.Click("btnEntry", "drpProgram", prg.ToString(), "txtVersion", ""));
			c.Click("btnEntry", "drpProgram", prg.ToString(), "txtVersion", "P" + tag, "txtComment", "プログラム版");
			c.Get("Secret/NewRelease.aspx");
			// 登録後はリリース履歴（プロジェクト全体）に移る
			c.Click("btnEntry2", "drpProgram", "-1", "txtVersion", "W" + tag, "txtComment", "全体版");
			Assert.Contains("リリース履歴", c.Html);
			// The pattern fixes the order: the end marker, then the version and its comment, then
			// the start marker.
			Assert.Matches("終了[\\s\\S]*W" + tag + "[\\s\\S]*全体版[\\s\\S]*開始", c.Html);
			Assert.DoesNotContain("P" + tag, c.Html);

			Change("drpProgram", prg.ToString());
			Assert.Matches("終了[\\s\\S]*P" + tag + "[\\s\\S]*プログラム版[\\s\\S]*開始", c.Html);
			Assert.DoesNotContain("W" + tag, c.Html);

			c.Get("Secret/NewRelease.aspx");
			Assert.Contains("すでに登録済みのバージョンです。", c.Click("btnEntry", "drpProgram", prg.ToString(), "txtVersion", "P" + tag));
			Assert.Equal(3, new Release().GetReleaseList(prj, prg).Rows.Count);
		}

		[Fact]
		public void ReleaseLogTwoTickedListsBugsCaredBetweenThem()
		{
			int prg = Lib.NewProgram(prj, "本体");
			int other = Lib.NewProgram(prj, "別");
			// Worked case: found 20 days ago. Bug 1 is cared 15 days ago, before the release made
			// just below. Bug 2 is never cared. Bug 3 is cared a year ahead. Bug 4 belongs to the
			// other program.
			DateTime found = DateTime.Now.AddDays(-20);
			AddBug(prg, "対処済", found, found.AddDays(5));
			AddBug(prg, "未対処", found);
			AddBug(prg, "先の対処", found, DateTime.Now.AddYears(1));
			AddBug(other, "別プログラム", found, found.AddDays(5));
			string ver = "v" + Lib.Tag();
			Lib.NewRelease(prj, prg, ver);

			c.Get("Secret/ReleaseLog.aspx");
			Change("drpProgram", prg.ToString());
			// Finds the checkbox of the row whose version fields are empty between the slashes and
			// whose date span begins with the fixed date, which is the starting row.
			string start = Regex.Match(c.Html, "name=\"(dlstRelLog\\$ctl\\d+\\$chkSelected)\"[^>]*>[^/]*/\\s*/\\s*<span[^>]*>2001/01/01").Groups[1].Value;
			Assert.NotEqual("", start);
			Assert.Contains("２つ選択してください。", c.Click("btnDiff", Tick(ver), "on"));
			// With the starting row and the new release ticked, only bug 1 lies inside the range:
			// it belongs to prg and was cared between the two. The uncared, future-cared and
			// other-program bugs are excluded.
			c.Click("btnDiff2", Tick(ver), "on", start, "on");
			Assert.Contains("バグ一覧", c.Html);
			Assert.Equal(new[] { 1 }, ListedIds());
		}

		// JPEG を受け取り、グラフ領域（凡例と総数の表より上）にある赤・青・緑の点の数を返す。
		int[] CurvePixels()
		{
			// A separate HttpClient shares c's cookie container, so the session authorises the
			// image request while c.Html stays unchanged.
			HttpClient http = new HttpClient(new HttpClientHandler { CookieContainer = c.Cookies });
			HttpResponseMessage res = http.GetAsync(new Uri(SiteClient.Base, "Secret/Graph.aspx")).Result;
			Assert.Equal("image/jpeg", res.Content.Headers.ContentType.MediaType);
			int[] n = new int[3];
			using (Bitmap bmp = new Bitmap(new MemoryStream(res.Content.ReadAsByteArrayAsync().Result)))
			{
				Assert.Equal(650, bmp.Width);
				// Only rows above y=430 are scanned. The three colour tests are mutually exclusive
				// (for example, red needs R>180 and green needs R<60), so each pixel is counted at
				// most once.
				for (int y = 0; y < 430; y++)
					for (int x = 0; x < bmp.Width; x++)
					{
						Color p = bmp.GetPixel(x, y);
						if (p.R > 180 && p.G < 80 && p.B < 80) n[0]++;
						if (p.B > 150 && p.R < 80 && p.G < 80) n[1]++;
						if (p.G > 70 && p.R < 60 && p.B < 60) n[2]++;
					}
			}
			return n;
		}

		[Fact]
		public void BugGraphDrawsFoundRemovedAndPredictedCurves()
		{
			int prg = Lib.NewProgram(prj, "本体");
			int empty = Lib.NewProgram(prj, "バグなし");
			// For i=4 the found offset is 4/2+4%3=3 days and the care offset is 4 days. When
			// i%3==0 (i=0,3,6,9), the bug stays uncared, which gives 8 cared and 4 open bugs.
			for (int i = 0; i < 12; i++)
				AddBug(prg, "曲線" + i, new DateTime(2026, 3, 1).AddDays(i / 2 + i % 3),
					i % 3 == 0 ? (DateTime?)null : new DateTime(2026, 3, 4).AddDays(i), 2, 1);

			Assert.Contains("src=\"Graph.aspx\"", c.Get("Secret/BugGraph.aspx"));
			// Every colour needs more than 30 pixels for both the whole project and the program.
			// The bug-free program must draw none of them.
			Assert.True(CurvePixels().All(n => n > 30), "プロジェクト全体");
			Change("drpProgram", prg.ToString());
			Assert.True(CurvePixels().All(n => n > 30), "プログラム");
			Change("drpProgram", empty.ToString());
			Assert.Equal(new[] { 0, 0, 0 }, CurvePixels());
		}

		// 工数集計の表の行（セルを | でつないだもの）
		string[] GridRows()
		{
			// Takes the dgrdManHour table up to its first closing tag and joins each row's cells
			// with &nbsp; removed. As the assertions show, the header row appears at both the top
			// and the bottom.
			string grid = Regex.Match(c.Html, "<table[^>]*id=\"dgrdManHour\"[^>]*>(.*?)</table>", RegexOptions.Singleline).Groups[1].Value;
			return Regex.Matches(grid, "<tr[^>]*>(.*?)</tr>", RegexOptions.Singleline).Cast<Match>()
				.Select(r => string.Join("|", Regex.Matches(r.Groups[1].Value, "<td[^>]*>(.*?)</td>", RegexOptions.Singleline)
					.Cast<Match>().Select(td => td.Groups[1].Value.Replace("&nbsp;", "").Trim()))).ToArray();
		}

		[Fact]
		public void SumManHourByKubunHasAColumnPerPriorityAndTotal()
		{
			int a = Lib.NewProgram(prj, "PrgA");
			int b = Lib.NewProgram(prj, "PrgB");
			int b2 = Lib.NewProgram(prj, "PrgB");
			DateTime found = new DateTime(2026, 1, 2);
			AddBug(a, "A小", found, new DateTime(2026, 1, 10), 2, 0.3f);
			AddBug(a, "A重", found, new DateTime(2026, 1, 10, 15, 0, 0), 5, 0.1f);
			AddBug(b, "B小", found, new DateTime(2026, 2, 3), 2, 1);
			AddBug(b, "B極", found, new DateTime(2026, 1, 20), 6, 0.5f);
			AddBug(b, "時間なし", found, new DateTime(2026, 1, 20), 1, 0);
			// 同じ名前の別のプログラムは別の行
			AddBug(b2, "B2大", found, new DateTime(2026, 2, 3), 4, 0.25f);
			const string head = "対処日付|プログラム|要望|小欠陥|中欠陥|大欠陥|重大|極めて重大|計";

			// 時間は入力したとおりの桁で出る
			c.Get("Secret/SumManHour.aspx");
			// With no grouping there is one row per program, and b and b2 stay separate despite
			// sharing a name. PrgB is 1+0.5=1.5, and the zero-hour priority-1 bug adds 0 to the
			// first column.
			Assert.Equal(new[] { head, "|PrgA|0|0.3|0|0|0.1|0|0.4", "|PrgB|0|1|0|0|0|0.5|1.5", "|PrgB|0|0|0|0.25|0|0|0.25", head }, GridRows());
			// "11" splits rows by care day and program, and "12" by care day with a total label.
			// The hour part of the PrgA care time does not separate that day.
			Change("drpKubun", "11");
			Assert.Equal(new[] { head, "2026/01/10|PrgA|0|0.3|0|0|0.1|0|0.4", "2026/01/20|PrgB|0|0|0|0|0|0.5|0.5",
				"2026/02/03|PrgB|0|1|0|0|0|0|1", "2026/02/03|PrgB|0|0|0|0.25|0|0|0.25", head }, GridRows());
			Change("drpKubun", "12");
			Assert.Equal(new[] { head, "2026/01/10|計|0|0.3|0|0|0.1|0|0.4", "2026/01/20|計|0|0|0|0|0|0.5|0.5",
				"2026/02/03|計|0|1|0|0.25|0|0|1.25", head }, GridRows());
			Change("drpKubun", "21");
			Assert.Equal(new[] { head, "2026/01|PrgA|0|0.3|0|0|0.1|0|0.4", "2026/01|PrgB|0|0|0|0|0|0.5|0.5",
				"2026/02|PrgB|0|1|0|0|0|0|1", "2026/02|PrgB|0|0|0|0.25|0|0|0.25", head }, GridRows());
			// Monthly totals: the first month is 0.3+0.1 from PrgA plus 0.5 from PrgB, giving 0.9.
			// The second month is 1+0.25, giving 1.25.
			Change("drpKubun", "22");
			Assert.Equal(new[] { head, "2026/01|計|0|0.3|0|0|0.1|0.5|0.9", "2026/02|計|0|1|0|0.25|0|0|1.25", head }, GridRows());
		}

		[Fact]
		public void OptionsChangePageSizeNewWindowPasswordAndListItems()
		{
			int prg = Lib.NewProgram(prj, "本体");
			for (int i = 1; i <= 12; i++)
				AddBug(prg, "要約" + i, new DateTime(2026, 4, 1));

			c.Get("Secret/Option.aspx");
			Assert.Contains("パスワード１と２が異なります", c.Click("btnEntry", "txtPass1", "a", "txtPass2", "b"));
			// The mismatched pair is refused, so the original password still authenticates.
			Assert.True(new Account().IsAuthenticate(prj, id, "pw"));

			// 一覧表示項目: プログラム説明を外し、要約を足す
			c.Get("Secret/SelBugListItems.aspx");
			// Removes the item labelled プログラム説明 and adds item 8. OK answers with a script that
			// closes the window.
			c.Press("プログラム説明", "削除");
			c.Click("btnAdd", "lstAllItems", "8");
			Assert.Contains("window.close();", c.Click("btnOK"));

			c.Get("Secret/Option.aspx");
			Assert.Contains("登録しました。", c.Click("btnEntry2", "drpPageSize", "20", "chkNewWindow", "on", "txtPass1", "new", "txtPass2", "new"));
			DataRow u = new User().GetUserInfo(new User().GetUserNoByID(id));
			// Reads back page size 20, the new-window flag 1, and items 1,2,8, which replace the
			// user's starting 1,2,3.
			Assert.Equal("20|1|1,2,8", string.Join("|", u[5], u[6], u[9]));

			c.Get("Secret/BugList.aspx");
			Assert.Contains(">要約</a>", c.Html);
			Assert.DoesNotContain("プログラム説明", c.Html);
			// With page size 20, all 12 bugs fit on one page.
			Assert.Equal(Enumerable.Range(1, 12).ToArray(), ListedIds().OrderBy(i => i).ToArray());
			// With the new-window option set, pressing an ID opens the detail page through
			// window.open.
			Assert.Contains("window.open(\"BugDetail.aspx?BugID=1\"", c.Press("dgrdBugList", "1"));
			// A fresh client signs in with the new password.
			Assert.Contains("window.parent.left.location.replace(\"Menu.aspx\")", new SiteClient().SignIn(id, "new", prj.ToString()));
		}

		static byte[] BugXml(params string[] bugs)
		{
			return Encoding.UTF8.GetBytes("<?xml version=\"1.0\" encoding=\"utf-8\"?>\n<bugs>\n" + string.Concat(bugs) + "</bugs>\n");
		}

		// Bug.ImportBug が読む列をすべて持つ <bug> 要素
		static string BugElem(int id, string program, string summary, string finder, string carer = "", string checker = "")
		{
			// Even indexes hold element names and the next index holds that element's text, which
			// is written in as given.
			string[] cols = { "bug_id", id.ToString(), "find_date", "2026/05/01", "program_name", program, "program_memo", program + "の説明",
				"version", "1.0", "component", "", "summary", summary, "detail", "", "finder", finder, "priority_name", "重大",
				"status_name", "対処済", "relation_bug", "", "carer", carer, "deadline", "", "cause", "", "care_detail", "",
				"care_clocking", "1.5", "care_date", "2026/05/02", "ok_flg", "", "checker", checker, "check_date", "", "comment", "" };
			StringBuilder sb = new StringBuilder("<bug>");
			for (int i = 0; i < cols.Length; i += 2)
				sb.Append("<" + cols[i] + ">" + cols[i + 1] + "</" + cols[i] + ">");
			return sb.Append("</bug>\n").ToString();
		}

		static string[] Summaries(int prj)
		{
			Bug b = new Bug();
			// Reads bugs 1 through GetNewBugID-1 in ID order and expects each of those IDs to
			// exist.
			return Enumerable.Range(1, b.GetNewBugID(prj) - 1).Select(i => b.GetBug(prj, i)[BugColIndex.Summary].ToString()).ToArray();
		}

		static string[] Programs(int prj)
		{
			// An ordinal sort keeps the expected order independent of culture.
			return new Program().GetProgramList(prj).Rows.Cast<DataRow>().Select(r => r[2].ToString()).OrderBy(n => n, StringComparer.Ordinal).ToArray();
		}

		[Fact]
		public void ImportXmlAddsOverwritesOrMakesNewProject()
		{
			int prg = Lib.NewProgram(prj, "本体");
			AddBug(prg, "既存", new DateTime(2026, 4, 1));
			string tag = Lib.Tag();
			string[] users = { "発見" + tag, "対処" + tag, "確認" + tag };

			c.Get("Secret/Import.aspx");
			Assert.Contains("XMLファイル名が入力されていません。", c.Upload("btnExec", "filXml", "", new byte[0]));
			c.Upload("btnExec", "filXml", "bugs.xml", BugXml(BugElem(1, "本体", "取込1", users[0], users[1], users[2]),
				BugElem(2, "新Prg" + tag, "取込2", "管理者")), "drpProject", prj.ToString());
			Assert.Contains("取込完了。", c.Html);
			// Imported bugs follow the existing one, so 取込1 becomes bug 2 and 取込2 becomes bug 3.
			Assert.Equal(new[] { "既存", "取込1", "取込2" }, Summaries(prj));
			Assert.Equal(new[] { "新Prg" + tag, "本体" }, Programs(prj));
			// 知らないユーザーはそれぞれ別のユーザー ID で作られる
			string[] ids = new User().GetUserList().Rows.Cast<DataRow>().Where(r => users.Contains(r[3].ToString()))
				.Select(r => r[1].ToString()).ToArray();
			Assert.Equal(3, ids.Length);
			Assert.Equal(3, ids.Distinct().Count());
			Assert.All(ids, i => Assert.Matches("^User\\d{4}$", i));
			DataRow one = new Bug().GetBug(prj, 2);
			Assert.Equal(users[0] + "|" + users[1] + "|" + users[2] + "|重大|対処済", string.Join("|", one[11], one[18], one[25], one[15], one[13]));

			c.Get("Secret/Import.aspx");
			c.Upload("btnExec2", "filXml", "bugs.xml", BugXml(BugElem(1, "上書Prg", "上書き", users[0])),
				"drpProject", prj.ToString(), "chkOverwrite", "on");
			Assert.Contains("取込完了。", c.Html);
			Assert.Equal(new[] { "上書き" }, Summaries(prj));
			Assert.Equal(new[] { "上書Prg" }, Programs(prj));

			c.Get("Secret/Import.aspx");
			// Project -1 creates a project. The check passes if any project with that name holds
			// exactly this one bug.
			c.Upload("btnExec", "filXml", "bugs.xml", BugXml(BugElem(1, "P", "新規" + tag, users[0])), "drpProject", "-1");
			Assert.Contains("取込完了。", c.Html);
			Assert.Contains(new Project().GetProjectList().Rows.Cast<DataRow>().Where(r => r[1].ToString() == "取込_新プロジェクト")
				.Select(r => Convert.ToInt32(r[0])), p => Summaries(p).SequenceEqual(new[] { "新規" + tag }));
		}

		[Fact]
		public void ImportUnregisteredStopsAtBug100()
		{
			c.Get("Secret/Import.aspx");
			// The file holds 103 bugs, but only 100 are stored, so the next ID is 101 and bug 100
			// is the hundredth element.
			c.Upload("btnExec", "filXml", "bugs.xml", BugXml(Enumerable.Range(1, 103).Select(i => BugElem(i, "P", "取込" + i, "管理者")).ToArray()),
				"drpProject", prj.ToString());
			Assert.Contains("取込完了。", c.Html);
			Assert.Equal(101, new Bug().GetNewBugID(prj));
			Assert.Equal("取込100", new Bug().GetBug(prj, 100)[BugColIndex.Summary]);
			// すでに 100 件あれば、もう取り込まない
			c.Get("Secret/Import.aspx");
			c.Upload("btnExec", "filXml", "bugs.xml", BugXml(BugElem(1, "P", "追加1", "管理者"), BugElem(2, "P", "追加2", "管理者")),
				"drpProject", prj.ToString());
			// A project that already has 100 bugs accepts none of the two new ones.
			Assert.Equal(101, new Bug().GetNewBugID(prj));
		}
	}
}
