/*
 * Tests the bug-tracking data-access library against its database. LibrarySearchData is an xUnit
 * class fixture built once and shared by LibraryTests; the search, count and man-hour tests only
 * read it. Other tests make their own projects through Lib, so they never change the fixture. Lib
 * fills DataRows by fixed column index, in the same shape the pages use, and returns the new IDs.
 * Helpers Ids and Rows flatten results into sorted ints or "|"-joined strings, so each expectation
 * is one array. OnePool gives an object a one-connection pool, so a failed call that leaves its
 * connection open makes the next call time out.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using JalveRel.BugDBObjects;
using Xunit;

namespace JalveRel.Tests
{
	// 検索・集計のテストが共有するプロジェクト（テスト中は変更しない）
	public class LibrarySearchData
	{
		public int Prj, PrgA, PrgB, UserA, UserB;

		/// <summary>
		/// The fixture can be built before any test code runs, so it sets the connection string
		/// itself.
		/// </summary>
		public LibrarySearchData()
		{
			Lib.UseStandIn();
			UserA = Lib.NewUser("検索A");
			UserB = Lib.NewUser("検索B");
			Prj = Lib.NewProject(UserA, UserB);
			PrgA = Lib.NewProgram(Prj, "PrgA");
			PrgB = Lib.NewProgram(Prj, "PrgB");
			Lib.NewRelease(Prj, PrgA, "1.0");
			Lib.NewRelease(Prj, PrgA, "1.1");
			// Program -1 gives a release to the whole project, which VersionAndComponentLists uses
			// as the fallback for PrgB.
			Lib.NewRelease(Prj, -1, "9.0");
			// 1: 未更新、2: 対処済、3: 確認済 OK（担当者なし）、4: 対処済
			Add(PrgA, "1.0", "core", "画面 表示 崩れ", "ボタン 位置", 2, UserA, "2026/01/10", "2026/02/10", 0.5f, 1);
			Add(PrgA, "1.1", "db", "画面 遅い", "検索 遅延", 4, UserB, "2026/01/20", "2026/01/25", 1.5f, 4);
			Add(PrgB, "2.0", "core", "印刷 エラー", "", 5, -1, "2026/02/05", "2026/02/10", 2f, 5);
			Add(PrgB, "2.0", "ui", "表示 エラー", "", 2, UserB, "2026/02/05", "2026/02/20", 3f, 4);
		}

		/// <summary>
		/// AddBug numbers bugs from 1 within a project, so the four calls in the constructor make
		/// bugs 1 to 4. Columns 10 and 24 take UserA as finder and checker.
		/// </summary>
		private void Add(int prg, string ver, string comp, string summary, string detail, int pri, int carer,
			string found, string cared, float hours, int status)
		{
			DataRow r = Lib.BugRow(Prj, prg, summary);
			// The invariant culture makes "2026/01/10" parse the same on any machine.
			r[2] = DateTime.Parse(found, CultureInfo.InvariantCulture);
			r[6] = ver;
			r[7] = comp;
			r[9] = detail;
			r[10] = UserA;
			r[14] = pri;
			r[17] = carer;
			r[21] = hours;
			r[22] = DateTime.Parse(cared, CultureInfo.InvariantCulture);
			r[24] = UserA;
			Bug b = new Bug();
			r[1] = b.AddBug(r);
			if (status != 1)
			{
				r[12] = status;
				// Column 23 is the OK flag written with the status update, which is why bug 3
				// reads as OK in the search columns.
				r[23] = "1";
				b.UpdateBug(r);
			}
		}
	}

	// テストのデータを作るヘルパー
	internal static class Lib
	{
		public static void UseStandIn()
		{
			// Every library object reads this default, and OnePool builds on it for one object at
			// a time.
			DBBase.DefaultConString = "Data Source=127.0.0.1,14330;Initial Catalog=jalverelbug;User ID=sa;Password=sa";
		}

		private static int seq;
		public static string Tag()
		{
			// Combines the time, a per-process counter and six characters of a new GUID.
			// Interlocked keeps the counter distinct across parallel tests.
			return DateTime.Now.ToString("HHmmss") + Interlocked.Increment(ref seq) + Guid.NewGuid().ToString("N").Substring(0, 6);
		}

		public static int NewUser(string name, int pms = 1, string id = null, string pass = "pw")
		{
			User u = new User();
			DataRow r = u.NewRow();
			id = id ?? "t" + Lib.Tag();
			r[1] = id;
			r[2] = pass;
			// The display name also gets a Tag, so only its start is checked, as StartsWith does
			// in the bug test.
			r[3] = name + Lib.Tag();
			r[4] = pms;
			r[5] = 10;
			r[6] = "0";
			r[9] = "1,2,3";
			u.AddUser(r);
			// The new user number is looked up by login ID after the add.
			return u.GetUserNoByID(id);
		}

		public static int NewProject(params int[] users)
		{
			// The leading -1 never shows as a member, as UpdateUserInProjectBothWays shows; the
			// passed users become the members.
			return new Project().AddProject("テスト" + Lib.Tag(), new int[] { -1 }.Concat(users).ToArray());
		}

		public static int NewProgram(int prj, string name)
		{
			Program p = new Program();
			DataRow r = p.NewRow();
			r[0] = prj;
			r[2] = name;
			r[3] = name + "の説明";
			// Program IDs count from 1 within a project, as ProgramAddUpdateDeleteAndValidation
			// checks.
			return p.AddProgram(r);
		}

		public static void NewRelease(int prj, int prg, string ver, DateTime? date = null)
		{
			Release rel = new Release();
			DataRow r = rel.NewRow();
			r[0] = prj;
			r[1] = prg;
			r[2] = ver;
			// Without a date, the release gets the current time, so releases added later sort as
			// newer.
			r[3] = date ?? DateTime.Now;
			r[4] = 1;
			r[5] = "リリース" + ver;
			rel.AddRelease(r);
		}

		// AddBug / BugDetail ページと同じように組み立てた行
		public static DataRow BugRow(int prj, int prg, string summary)
		{
			// Strings get "" rather than null, -1 marks no finder, carer or checker, and priority
			// 1 reads back as 要望.
			DataRow r = new Bug().NewRow();
			r[0] = prj;
			r[3] = prg;
			r[6] = "";
			r[7] = "";
			r[8] = summary;
			r[9] = "";
			r[10] = -1;
			r[14] = 1;
			r[16] = "";
			r[17] = -1;
			r[19] = "";
			r[20] = "";
			r[24] = -1;
			r[27] = "";
			return r;
		}
	}

	// データアクセスライブラリを SQL Server の代替経由で使うテスト
	public class LibraryTests : IClassFixture<LibrarySearchData>
	{
		private readonly LibrarySearchData d;

		/// <summary>
		/// xUnit passes in the single shared fixture instance.
		/// </summary>
		public LibraryTests(LibrarySearchData data)
		{
			d = data;
		}

		#region ヘルパー
		private static void Err(ErrorCode code, Action act)
		{
			// Assert.Throws needs the exact type BugDBException, and the code must match too.
			Assert.Equal(code, Assert.Throws<BugDBException>(act).ErrorCode);
		}

		private BugSearchKey Key()
		{
			// Limits every search to the fixture's project, so bugs from other tests never appear.
			BugSearchKey k = new BugSearchKey();
			k.ProjectID = d.Prj;
			return k;
		}

		private static int[] Ids(BugSearchKey k)
		{
			// Sorting makes the assertions independent of the order SearchBug2 returns.
			return new Bug().SearchBug2(k).Rows.Cast<DataRow>().Select(r => Convert.ToInt32(r["ID"])).OrderBy(i => i).ToArray();
		}

		private static string[] Rows(DataTable t, params string[] cols)
		{
			// Floats and doubles use "0.0#", so 2 becomes "2.0", 0.5 becomes "0.5" and 1.25 stays
			// "1.25". Other values use ToString, which turns DBNull into "".
			return t.Rows.Cast<DataRow>().Select(r => string.Join("|", cols.Select(c =>
				r[c] is float || r[c] is double ? Convert.ToDouble(r[c]).ToString("0.0#") : r[c].ToString()))).ToArray();
		}

		// 接続が 1 本だけのプールを使う。失敗した操作が接続を閉じなければ、次の操作は接続を待って失敗する
		private static T OnePool<T>(T db) where T : DBBase
		{
			// Connect Timeout 3 keeps the wait for a leaked connection short.
			db.ConnectionString = DBBase.DefaultConString + ";Max Pool Size=1;Connect Timeout=3";
			return db;
		}

		private static void CloseToNow(object value)
		{
			// A five-minute window tolerates a clock difference between the test machine and the
			// database.
			Assert.InRange((DateTime)value, DateTime.Now.AddMinutes(-5), DateTime.Now.AddMinutes(5));
		}
		#endregion

		[Fact]
		public void AuthenticateChecksPasswordAndProjectMembership()
		{
			string id = "a" + Lib.Tag();
			int user = Lib.NewUser("認証", 1, id, "秘密pw");
			int member = Lib.NewProject(user);
			int other = Lib.NewProject();
			Account a = new Account();

			Assert.True(a.IsAuthenticate(member, id, "秘密pw"));
			// Project -1 checks only the password, while a project the user is not in fails even
			// with the right password.
			Assert.True(a.IsAuthenticate(-1, id, "秘密pw"));
			Assert.False(a.IsAuthenticate(other, id, "秘密pw"));
			Assert.False(a.IsAuthenticate(-1, id, "違う"));
		}

		[Fact]
		public void BugIsAddedAsNewAndUpdateStampsCareAndCheckDates()
		{
			int user = Lib.NewUser("発見者");
			int prj = Lib.NewProject(user);
			int prg = Lib.NewProgram(prj, "本体");
			Bug b = new Bug();
			DataRow r = Lib.BugRow(prj, prg, "起動しない");
			r[10] = user;
			r[12] = 3;
			Assert.Equal(1, b.AddBug(r));
			// Status 3 in the row is ignored, and the bug is stored as 1 (新規); the next bug in the
			// project gets ID 2.
			Assert.Equal(2, b.AddBug(Lib.BugRow(prj, prg, "二件目")));

			DataRow got = b.GetBug(prj, 1);
			Assert.Equal("起動しない", got[BugColIndex.Summary]);
			Assert.Equal((short)1, got[BugColIndex.StatusID]);
			Assert.Equal("新規", got[BugColIndex.StatusName]);
			Assert.Equal("本体", got[BugColIndex.ProgramName]);
			Assert.Equal("要望", got[BugColIndex.PriorityName]);
			Assert.StartsWith("発見者", got[BugColIndex.FinderName].ToString());
			CloseToNow(got[BugColIndex.FindDate]);
			Assert.Equal(DBNull.Value, got[BugColIndex.CareDate]);

			r[1] = 1;
			r[12] = 4;
			r[21] = "2.5";
			b.UpdateBug(r);
			got = b.GetBug(prj, 1);
			Assert.Equal("対処済", got[BugColIndex.StatusName]);
			Assert.Equal(2.5, Convert.ToDouble(got[BugColIndex.CareClocking]));
			CloseToNow(got[BugColIndex.CareDate]);
			Assert.Equal(DBNull.Value, got[BugColIndex.CheckDate]);

			DateTime cared = (DateTime)got[BugColIndex.CareDate];
			// Sleeping past one second makes a restamped care date show as a change.
			Thread.Sleep(1100);
			r[12] = 5;
			r[23] = '1';
			b.UpdateBug(r);
			got = b.GetBug(prj, 1);
			Assert.Equal(cared, got[BugColIndex.CareDate]);
			CloseToNow(got[BugColIndex.CheckDate]);
			Assert.Equal("1", got[BugColIndex.OkFlg]);

			r[1] = 99;
			// An update of an unknown ID raises the UpdateBug code, while GetBug raises
			// ArgumentException instead.
			Err(ErrorCode.UpdateBug, () => b.UpdateBug(r));
			Assert.Throws<ArgumentException>(() => b.GetBug(prj, 99));
		}

		[Fact]
		public void BugValidationCountsShiftJisBytes()
		{
			int prj = Lib.NewProject();
			int prg = Lib.NewProgram(prj, "本体");
			Bug b = new Bug();
			Err(ErrorCode.NoSelectPrg, () => b.AddBug(Lib.BugRow(prj, -1, "要約")));
			Err(ErrorCode.NoneSummary, () => b.AddBug(Lib.BugRow(prj, prg, "")));
			DataRow r = Lib.BugRow(prj, prg, "要約");
			// Nine full-width characters are 18 Shift-JIS bytes and are refused; eight (16 bytes)
			// pass, and 16 'あ' (32 bytes) pass for the component.
			r[6] = "バージョン１２３４";
			Err(ErrorCode.OverVersion, () => b.AddBug(r));
			r[6] = "バージョン１２３";
			r[7] = new string('あ', 16);
			int id = b.AddBug(r);
			Assert.Equal("バージョン１２３", b.GetBug(prj, id)[BugColIndex.Version]);
			Assert.Equal(new string('あ', 16), b.GetBug(prj, id)[BugColIndex.Component]);

			DataRow empty = Lib.BugRow(prj, prg, "");
			empty[1] = id;
			// Both objects share one one-connection pool, so GetNewBugID answers only if the
			// failed update gave its connection back.
			Err(ErrorCode.NoneSummary, () => OnePool(new Bug()).UpdateBug(empty));
			Assert.Equal(id + 1, OnePool(new Bug()).GetNewBugID(prj));
		}

		[Fact]
		public void SearchByRanges()
		{
			// 対処日の範囲は現在のカルチャで SQL に埋め込まれる（サイトは ja-JP）
			CultureInfo culture = Thread.CurrentThread.CurrentCulture;
			// The care-date range is formatted with the current culture, and the original culture
			// is restored in the finally block.
			Thread.CurrentThread.CurrentCulture = new CultureInfo("ja-JP");
			BugSearchKey k = Key();
			k.BugID1 = 2;
			k.BugID2 = 3;
			Assert.Equal(new[] { 2, 3 }, Ids(k));

			k = Key();
			k.FindDate1 = "2026/01/15";
			k.FindDate2 = "2026/02/05";
			// The range includes both ends: bugs 2 (01/20), 3 and 4 (02/05) match, and bug 1
			// (01/10) does not.
			Assert.Equal(new[] { 2, 3, 4 }, Ids(k));

			k = Key();
			k.CareDate1 = new DateTime(2026, 1, 25);
			k.CareDate2 = new DateTime(2026, 2, 10);
			try
			{
				// Care dates 01/25, 02/10 and 02/10 fall in the range; bug 4's 02/20 does not.
				Assert.Equal(new[] { 1, 2, 3 }, Ids(k));
			}
			finally
			{
				Thread.CurrentThread.CurrentCulture = culture;
			}
		}

		[Fact]
		public void SearchByProgramVersionComponentAndCarer()
		{
			BugSearchKey k = Key();
			k.ProgramID = d.PrgB;
			Assert.Equal(new[] { 3, 4 }, Ids(k));
			k = Key();
			k.Version = "1.0";
			Assert.Equal(new[] { 1 }, Ids(k));
			k = Key();
			k.Component = "core";
			Assert.Equal(new[] { 1, 3 }, Ids(k));
			k = Key();
			k.CarerID = d.UserB;
			Assert.Equal(new[] { 2, 4 }, Ids(k));
			k = Key();
			// Only bug 3 was added with carer -1.
			k.CarerUnEntry = true;
			Assert.Equal(new[] { 3 }, Ids(k));
		}

		[Fact]
		public void SearchByWordsWithAndOr()
		{
			BugSearchKey k = Key();
			k.Summary = "画面 表示";
			Assert.Equal(new[] { 1 }, Ids(k));
			k.SummaryAndSearch = false;
			// OR adds bug 2 (画面) and bug 4 (表示) to bug 1.
			Assert.Equal(new[] { 1, 2, 4 }, Ids(k));
			k = Key();
			// A full-width space also splits words, and Detail is ANDed with the summary result:
			// 印刷 or 遅い gives 2 and 3, and 遅延 keeps 2.
			k.Summary = "印刷　遅い";
			k.SummaryAndSearch = false;
			k.Detail = "遅延";
			Assert.Equal(new[] { 2 }, Ids(k));
			// 余分な空白は語にならない
			k = Key();
			k.Summary = " 印刷  遅い ";
			k.SummaryAndSearch = false;
			// Leading and doubled spaces create no empty word, which would otherwise match every
			// bug.
			Assert.Equal(new[] { 2, 3 }, Ids(k));
		}

		[Fact]
		public void SearchByPriorityStatusAndLastUpdateAndShowsColumns()
		{
			BugSearchKey k = Key();
			// Non-zero entries are the selected IDs, so this picks priority 2 (bugs 1 and 4).
			k.Priority = new[] { 0, 2, 0, 0, 0, 0 };
			Assert.Equal(new[] { 1, 4 }, Ids(k));
			k = Key();
			k.Status = new[] { 0, 0, 0, 4, 5 };
			Assert.Equal(new[] { 2, 3, 4 }, Ids(k));
			k = Key();
			// LastUpdate 0 keeps bugs 2, 3 and 4, the ones updated after being added.
			k.LastUpdate = 0;
			Assert.Equal(new[] { 2, 3, 4 }, Ids(k));

			k = Key();
			k.BugID1 = 3;
			DataTable t = new Bug().SearchBug2(k);
			// The check date shows today because UpdateBug stamped it when the fixture was built,
			// and the carer column is DBNull for carer -1.
			Assert.Equal(new[] { "PrgB|重大|確認済|印刷 エラー|2026/02/05|2.0|2026/02/10|OK|" + DateTime.Now.ToString("yyyy/MM/dd") },
				Rows(t, "プログラム名", "重要度", "状態", "要約", "発生日時", "バージョン", "対処日時", "確認", "確認日時"));
			Assert.Equal(DBNull.Value, t.Rows[0]["対処者"]);
		}

		[Fact]
		public void VersionAndComponentLists()
		{
			Bug b = new Bug();
			// Versions come newest first.
			Assert.Equal(new[] { "1.1", "1.0" }, Rows(b.GetVersionList(d.Prj, d.PrgA), "version"));
			// プログラムのリリースがなければプロジェクト全体のもの
			Assert.Equal(new[] { "9.0" }, Rows(b.GetVersionList(d.Prj, d.PrgB), "version"));
			// Components are distinct values taken from the program's bugs.
			Assert.Equal(new[] { "core", "db" }, Rows(b.GetComponentList(d.Prj, d.PrgA), "component").OrderBy(s => s));
		}

		[Fact]
		public void BugCountsByFoundAndCaredDate()
		{
			Bug b = new Bug();
			DataTable t = b.GetBugCnt(d.Prj, -1);
			// Bugs are counted per find date, so 2026/02/05 has 2; -1 means all programs, and cnt
			// is an int.
			Assert.Equal(new[] { "2026/01/10|1", "2026/01/20|1", "2026/02/05|2" }, Rows(t, "fdate", "cnt"));
			Assert.IsType<int>(t.Rows[0]["cnt"]);
			Assert.Equal(new[] { "2026/02/05|2" }, Rows(b.GetBugCnt(d.Prj, d.PrgB), "fdate", "cnt"));
			// 状態4以上だけが除去数
			Assert.Equal(new[] { "2026/01/25|1", "2026/02/10|1", "2026/02/20|1" }, Rows(b.GetBugCnt2(d.Prj, -1), "fdate", "cnt"));
			Assert.Equal(new[] { "2026/01/25|1" }, Rows(b.GetBugCnt2(d.Prj, d.PrgA), "fdate", "cnt"));
		}

		[Fact]
		public void ManHourForEachKubun()
		{
			Bug b = new Bug();
			string a = d.PrgA + "|", p = d.PrgB + "|";
			string[] cols = { "care_date", "program_id", "priority_id", "man_hour" };
			// Kubun 0 sums hours per program and priority with no care date. Bug 1 is included
			// although its status is 1.
			Assert.Equal(new[] { "|" + a + "2|0.5", "|" + a + "4|1.5", "|" + p + "2|3.0", "|" + p + "5|2.0" },
				Rows(b.GetManHour(d.Prj, 0), cols));
			Assert.Equal("PrgA|PrgAの説明|小欠陥", Rows(b.GetManHour(d.Prj, 0), "program_name", "program_memo", "priority_name")[0]);
			Assert.Equal(new[] { "2026/01/25|" + a + "4|1.5", "2026/02/10|" + a + "2|0.5", "2026/02/10|" + p + "5|2.0", "2026/02/20|" + p + "2|3.0" },
				Rows(b.GetManHour(d.Prj, 11), cols));
			// Kubun 12 merges programs into program_id 0 with memo 計, and kubun 11 splits the same
			// sums per program.
			Assert.Equal(new[] { "2026/01/25|0|4|1.5|計", "2026/02/10|0|2|0.5|計", "2026/02/10|0|5|2.0|計", "2026/02/20|0|2|3.0|計" },
				Rows(b.GetManHour(d.Prj, 12), "care_date", "program_id", "priority_id", "man_hour", "program_memo"));
			Assert.Equal(new[] { "2026/01|" + a + "4|1.5", "2026/02|" + a + "2|0.5", "2026/02|" + p + "2|3.0", "2026/02|" + p + "5|2.0" },
				Rows(b.GetManHour(d.Prj, 21), cols));
			// Kubun 22 totals per month across programs: February priority 2 is bug 1's 0.5 plus
			// bug 4's 3.0, giving 3.5.
			Assert.Equal(new[] { "2026/01|0|4|1.5", "2026/02|0|2|3.5", "2026/02|0|5|2.0" },
				Rows(b.GetManHour(d.Prj, 22), cols));
		}

		#region 取込
		/// <summary>
		/// The import table holds every column as a string, including dates and numbers.
		/// </summary>
		private static readonly string[] ImportCols = { "bug_id", "find_date", "program_name", "program_memo", "version", "component",
			"summary", "detail", "finder", "priority_name", "status_name", "relation_bug", "carer", "deadline", "cause",
			"care_detail", "care_clocking", "care_date", "ok_flg", "checker", "check_date", "comment" };

		private static DataTable ImportTable()
		{
			DataTable t = new DataTable("bug");
			foreach (string c in ImportCols)
				t.Columns.Add(c, typeof(string));
			return t;
		}

		private static DataRow ImportRow(DataTable t, int id, string summary, string program = "取込Prg")
		{
			DataRow r = t.NewRow();
			// Every column starts as "", so each test sets only the fields it checks.
			foreach (string c in ImportCols)
				r[c] = "";
			r["bug_id"] = id.ToString();
			r["find_date"] = "2026/03/01";
			r["program_name"] = program;
			r["summary"] = summary;
			t.Rows.Add(r);
			return r;
		}

		[Fact]
		public void ImportIntoNewProjectAddsMasters()
		{
			string tag = Lib.Tag();
			DataTable t = ImportTable();
			DataRow r = ImportRow(t, 1, "取込1" + tag);
			r["program_memo"] = "取込メモ";
			r["finder"] = "F" + tag;
			r["priority_name"] = "重大";
			r["status_name"] = "対処済";
			r["carer"] = "C" + tag;
			r["care_clocking"] = "1.5";
			r["care_date"] = "2026/03/02";
			r["ok_flg"] = "ok";
			r["checker"] = "K" + tag;
			r["check_date"] = "2026/03/03 10:00:00";
			r = ImportRow(t, 2, "取込2" + tag);
			r["finder"] = "F" + tag;
			r["priority_name"] = "不明";
			r["status_name"] = "不明";
			new Bug().ImportBug(t, false, -1, false);

			Bug b = new Bug();
			int prj = new Project().GetProjectList().Rows.Cast<DataRow>()
				.Where(p => p[1].ToString() == "取込_新プロジェクト").Select(p => Convert.ToInt32(p[0]))
				.First(p => b.GetNewBugID(p) == 3 && b.GetBug(p, 1)[BugColIndex.Summary].ToString() == "取込1" + tag);
			DataRow one = b.GetBug(prj, 1), two = b.GetBug(prj, 2);
			// By index: program name and memo, priority and status names, the OK flag, the finder,
			// carer and checker names, then the care and check dates; ok_flg "ok" becomes "1".
			Assert.Equal("取込Prg|取込メモ|重大|対処済|1|F" + tag + "|C" + tag + "|K" + tag + "|2026/03/02|2026/03/03",
				string.Join("|", one[4], one[5], one[15], one[13], one[23], one[11], one[18], one[25],
					((DateTime)one[22]).ToString("yyyy/MM/dd"), ((DateTime)one[26]).ToString("yyyy/MM/dd")));
			Assert.Equal(one[BugColIndex.FinderID], two[BugColIndex.FinderID]);
			User u = new User();
			Assert.Equal(3, new[] { one[10], one[17], one[24] }.Select(n => u.GetUserInfo((int)n)[1]).Distinct().Count());
			Assert.Equal(one[BugColIndex.ProgramID], two[BugColIndex.ProgramID]);
			// Unknown priority and status names fall back to 要望 and 新規, and the OK flag falls back
			// to "0".
			Assert.Equal("要望|新規|0", string.Join("|", two[15], two[13], two[23]));
			Assert.Equal(DBNull.Value, two[BugColIndex.CareDate]);
			Assert.Equal(DBNull.Value, two[BugColIndex.CareClocking]);
		}

		[Fact]
		public void ImportAddsToProjectOrOverwritesIt()
		{
			int prj = Lib.NewProject();
			int old = Lib.NewProgram(prj, "旧Prg");
			new Bug().AddBug(Lib.BugRow(prj, old, "既存"));
			Lib.NewRelease(prj, old, "1.0");
			string file = Path.GetTempFileName();
			File.WriteAllText(file, "x");
			Attachment att = new Attachment();
			DataTable at = new DataTable();
			att.AddColumns(at);
			// Columns in order: project, bug, sequence (left null), name, type, source file path
			// and a last column left null.
			at.Rows.Add((short)prj, 1, DBNull.Value, "x.txt", "text/plain", file, DBNull.Value);
			att.AddAttachment(at);

			DataTable t = ImportTable();
			ImportRow(t, 1, "追加", "旧Prg");
			// Adding ignores bug_id 1 in the file and gives the next free ID, 2, reusing the
			// program that matches by name.
			new Bug().ImportBug(t, false, prj, false);
			Assert.Equal(old, new Bug().GetBug(prj, 2)[BugColIndex.ProgramID]);

			t = ImportTable();
			ImportRow(t, 1, "上書き", "新Prg");
			// Overwrite replaces the project's bugs, programs and attachments, so the next ID is 2
			// and only 新Prg (ID 1) remains.
			new Bug().ImportBug(t, true, prj, false);
			Assert.Equal(2, new Bug().GetNewBugID(prj));
			Assert.Equal("上書き|新Prg", string.Join("|", new Bug().GetBug(prj, 1)[8], new Bug().GetBug(prj, 1)[4]));
			Assert.Equal(new[] { "1|新Prg" }, Rows(new Program().GetProgramList(prj), "program_id", "program_name"));
			// Two rows are only the start and end rows seen in ReleaseAddListAndDuplicateVersion,
			// so release 1.0 is gone.
			Assert.Equal(2, new Release().GetReleaseList(prj, old).Rows.Count);
			Assert.Equal(0, att.GetAttachment(prj, 1).Rows.Count);
			File.Delete(file);
		}

		[Fact]
		public void ImportUnregisteredStopsAtBug100()
		{
			int prj = Lib.NewProject();
			DataTable t = ImportTable();
			// 103 rows are offered, but only 100 are stored, so the next ID is 101.
			for (int i = 1; i <= 103; i++)
				ImportRow(t, i, "件" + i);
			new Bug().ImportBug(t, false, prj, false);
			Assert.Equal(101, new Bug().GetNewBugID(prj));
		}

		[Fact]
		public void ImportBadDateNamesBugIdAndRollsBack()
		{
			int prj = Lib.NewProject();
			DataTable t = ImportTable();
			ImportRow(t, 1, "正常");
			ImportRow(t, 7, "日付誤り")["find_date"] = "2026/13/45";
			BugDBException e = Assert.Throws<BugDBException>(() => new Bug().ImportBug(t, false, prj, false));
			Assert.Equal(ErrorCode.FindDateIsNoDate, e.ErrorCode);
			Assert.StartsWith("bug_id=7:発生日時が正しくありません。", e.Message);
			Assert.Equal(1, new Bug().GetNewBugID(prj));
		}
		#endregion

		[Fact]
		public void AttachmentAddListFileAndDelete()
		{
			int prj = Lib.NewProject();
			int prg = Lib.NewProgram(prj, "本体");
			int bug = new Bug().AddBug(Lib.BugRow(prj, prg, "添付"));
			byte[] data = Enumerable.Range(0, 2500).Select(i => (byte)(i * 7)).ToArray();
			string f1 = Path.GetTempFileName(), f2 = Path.GetTempFileName(), outFile = Path.GetTempFileName();
			File.WriteAllBytes(f1, data);
			File.WriteAllText(f2, "memo");
			// The 3000-byte target checks that GetAttachFile leaves exactly the 2500 stored bytes,
			// with no leftover tail.
			File.WriteAllBytes(outFile, new byte[3000]);	// 書き出し先にもっと大きなファイルがある

			Attachment att = new Attachment();
			DataTable t = new DataTable();
			att.AddColumns(t);
			t.Rows.Add((short)prj, bug, DBNull.Value, "画像.bin", "application/octet-stream", f1, DBNull.Value);
			// A row with a sequence number and no file path is treated as already stored and is
			// skipped, so the other two get sequences 1 and 2.
			t.Rows.Add((short)prj, bug, (short)9, "登録済み.txt", "text/plain", "", DBNull.Value);
			t.Rows.Add((short)prj, bug, DBNull.Value, "memo.txt", "text/plain", f2, DBNull.Value);
			att.AddAttachment(t);

			DataTable list = att.GetAttachment(prj, bug);
			Assert.Equal(new[] { "1|画像.bin|application/octet-stream", "2|memo.txt|text/plain" },
				Rows(list, "seq_no", "attachment_name", "attachment_type").OrderBy(s => s));
			att.GetAttachFile(prj, bug, "画像.bin", outFile);
			Assert.Equal(data, File.ReadAllBytes(outFile));

			// 一時ファイルの行はファイルだけを消す
			DataRow tmp = att.NewRow();
			tmp[AttachColIndex.FileName] = f1;
			att.DeleteAttachment(tmp);
			Assert.False(File.Exists(f1));

			att.DeleteAttachment(list.Rows.Cast<DataRow>().First(r => r["attachment_name"].ToString() == "画像.bin"));
			t.Rows.RemoveAt(0);
			t.Rows.RemoveAt(0);
			// Only the memo row is left in t, and it gets sequence 3 rather than the freed 1.
			att.AddAttachment(t);
			Assert.Equal(new[] { "2|memo.txt", "3|memo.txt" }, Rows(att.GetAttachment(prj, bug), "seq_no", "attachment_name").OrderBy(s => s));
			File.Delete(f2);
			File.Delete(outFile);
		}

		[Fact]
		public void ReleaseAddListAndDuplicateVersion()
		{
			int prj = Lib.NewProject();
			int prg = Lib.NewProgram(prj, "本体");
			Lib.NewRelease(prj, prg, "1.0");
			// 1.1 is dated a minute later to fix its order as the newest.
			Lib.NewRelease(prj, prg, "1.1", DateTime.Now.AddMinutes(1));
			Lib.NewRelease(prj, -1, "1.0");
			// A version repeated within one program is refused, while the same version for the
			// whole project (-1) was accepted.
			BugDBException e = Assert.Throws<BugDBException>(() => Lib.NewRelease(prj, prg, "1.0"));
			Assert.Equal(ErrorCode.RegisteredVersion, e.ErrorCode);
			Assert.Equal("すでに登録済みのバージョンです。", e.Message);

			DataTable t = new Release().GetReleaseList(prj, prg);
			// Listed as the 終了 row, versions newest first, then 開始; project-wide releases show
			// プロジェクト全体 as the program name.
			Assert.Equal(new[] { "|終了|本体", "1.1|リリース1.1|本体", "1.0|リリース1.0|本体", "|開始|本体" },
				Rows(t, "version", "comment", "program_name"));
			Assert.Equal(new[] { "|終了|プロジェクト全体", "1.0|リリース1.0|プロジェクト全体", "|開始|プロジェクト全体" },
				Rows(new Release().GetReleaseList(prj, -1), "version", "comment", "program_name"));
		}

		[Fact]
		public void ProgramAddUpdateDeleteAndValidation()
		{
			int prj = Lib.NewProject();
			Program p = new Program();
			Assert.Equal(1, Lib.NewProgram(prj, "b本体"));
			Assert.Equal(2, Lib.NewProgram(prj, "a画面"));
			// IDs follow the order of adding, and the list is sorted by name.
			Assert.Equal(new[] { "2|a画面", "1|b本体" }, Rows(p.GetProgramList(prj), "program_id", "program_name"));

			DataRow r = p.NewRow();
			r[0] = prj;
			r[1] = 1;
			r[2] = "c改名";
			r[3] = "説明";
			p.UpdateProgram(r);
			Assert.Equal(new[] { "2|a画面|a画面の説明", "1|c改名|説明" }, Rows(p.GetProgramList(prj), "program_id", "program_name", "memo"));
			p.DeleteProgram(prj, 2);
			Assert.Equal(new[] { "1" }, Rows(p.GetProgramList(prj), "program_id"));

			// Deleting or updating a program that no longer exists raises its own code.
			Err(ErrorCode.DeleteProgram, () => p.DeleteProgram(prj, 2));
			r[1] = 2;
			Err(ErrorCode.UpdateProgram, () => p.UpdateProgram(r));
			r[2] = "";
			Err(ErrorCode.NonePrgName, () => p.AddProgram(r));
			r[2] = new string('名', 17);
			Err(ErrorCode.OverPrgName, () => p.AddProgram(r));
			r[2] = "名";
			r[3] = new string('説', 129);
			Err(ErrorCode.OverPrgMemo, () => p.UpdateProgram(r));
			// The list still loads on a one-connection pool after a failed validation.
			Err(ErrorCode.OverPrgMemo, () => OnePool(new Program()).UpdateProgram(r));
			Assert.Single(OnePool(new Program()).GetProgramList(prj).Rows);
		}

		[Fact]
		public void ProjectAddRenameDelete()
		{
			Project p = new Project();
			DataRow r = p.NewRow();
			r[1] = "新規" + Lib.Tag();
			// The new project ID is returned and written into r so UpdateProject finds it.
			int prj = p.AddProject(r);
			r[0] = prj;
			r[1] = "改名" + Lib.Tag();
			p.UpdateProject(r);
			Assert.Contains(prj + "|" + r[1], Rows(p.GetProjectList(), "project_id", "project_name"));
			p.DeleteProject(prj);
			Assert.DoesNotContain(prj.ToString(), Rows(p.GetProjectList(), "project_id"));
			Err(ErrorCode.DeleteProject, () => p.DeleteProject(prj));
			Err(ErrorCode.UpdateProject, () => p.UpdateProject(r));

			// 名前と参加ユーザーの更新は ID・プロジェクト自身の行・バグを残す
			int user = Lib.NewUser("参加");
			prj = Lib.NewProject();
			new Bug().AddBug(Lib.BugRow(prj, Lib.NewProgram(prj, "本体"), "残る"));
			r[1] = "更新" + Lib.Tag();
			// This overload renames and replaces members in one call, keeping the ID and the bug,
			// so the next bug ID is still 2.
			p.UpdateProject(prj, r[1].ToString(), new[] { -1, user });
			Assert.Contains(prj + "|" + r[1], Rows(p.GetProjectList(), "project_id", "project_name"));
			Assert.Equal(new[] { user.ToString() }, Rows(p.GetUserListByPrj(prj), "user_no"));
			Assert.Equal(2, new Bug().GetNewBugID(prj));
		}

		[Fact]
		public void UpdateUserInProjectBothWays()
		{
			int u1 = Lib.NewUser("参加1"), u2 = Lib.NewUser("参加2");
			int p1 = Lib.NewProject(), p2 = Lib.NewProject();
			Project prj = new Project();
			User usr = new User();

			prj.UpdateUserInProject(p1, new[] { -1, u1, u2 });
			// Sorting by length then text puts the decimal IDs in numeric order.
			Assert.Equal(new[] { u1.ToString(), u2.ToString() }, Rows(prj.GetUserListByPrj(p1), "user_no").OrderBy(s => s.Length).ThenBy(s => s));
			prj.UpdateUserInProject(p1, new[] { u2 });
			Assert.Equal(new[] { u2.ToString() }, Rows(prj.GetUserListByPrj(p1), "user_no"));
			DataTable list = usr.GetUserList(p1, true);
			// Passing true adds a 未入力 placeholder row first.
			Assert.Equal("－未入力－", list.Rows[0][UsrColIndex.Name]);
			Assert.Equal("管理者", list.Rows[1][UsrColIndex.PermissionName]);

			usr.UpdateUserInProject(u1, new[] { -1, p1, p2 });
			Assert.Equal(new[] { p1.ToString(), p2.ToString() }, Rows(usr.GetProjectListByUser(u1), "project_id").OrderBy(s => s.Length).ThenBy(s => s));
			Assert.Equal(2, prj.GetProjectListByUser(u1).Rows.Count);
			// Unknown project 32000 fails with InsertProject, and the count staying at 2 shows no
			// change was kept.
			Err(ErrorCode.InsertProject, () => usr.UpdateUserInProject(u1, new[] { p1, 32000 }));
			Assert.Equal(2, usr.GetProjectListByUser(u1).Rows.Count);
		}

		[Fact]
		public void UserAddUpdateDeleteAndValidation()
		{
			User u = new User();
			string id = "u" + Lib.Tag();
			int no = Lib.NewUser("利用者", 2, id, "old");
			int prj = Lib.NewProject(no);

			DataRow r = u.NewRow();
			r[1] = "";
			r[2] = "";
			r[3] = "自動ID";
			r[5] = 10;
			r[6] = "0";
			u.AddUser(r);
			// An empty login ID is generated as "User" plus four digits and written back into r.
			Assert.Matches("^User[0-9]{4}$", r[1].ToString());

			r = u.GetUserInfo(no);
			// An empty password keeps the stored one, as the later IsAuthenticate with "old"
			// shows.
			r[2] = "";
			r[3] = "改名";
			r[5] = 20;
			r[6] = "1";
			r[9] = "1,9";
			u.UpdateUser(r);
			string[] got = Rows(u.GetUserList(), "user_no", "password", "user_name", "permission_id", "page_size", "new_window", "buglist_items")
				.First(s => s.StartsWith(no + "|")).Split('|');
			Assert.Equal("改名|2|20|1|1,9", string.Join("|", got.Skip(2)));
			// パスワードはソルト付きのハッシュで保存され、同じパスワードで認証できる
			Assert.Equal(64, got[1].Length);
			Assert.True(new Account().IsAuthenticate(-1, id, "old"));
			r[2] = "new";
			u.UpdateUser(r);
			Assert.True(new Account().IsAuthenticate(-1, id, "new"));

			r[1] = "";
			Err(ErrorCode.NoneUsrID, () => u.UpdateUser(r));
			// 33 characters is over the login-ID limit; the name and password checks use the same
			// count.
			r[1] = new string('i', 33);
			Err(ErrorCode.OverUsrID, () => u.AddUser(r));
			r[1] = id;
			r[3] = new string('名', 33);
			Err(ErrorCode.OverUsrName, () => u.UpdateUser(r));
			r[3] = "名";
			r[2] = new string('p', 33);
			Err(ErrorCode.OverUsrPass, () => u.UpdateUser(r));

			u.DeleteUser(no);
			// Deleting a user also removes their project memberships.
			Assert.Equal(0, new Project().GetUserListByPrj(prj).Rows.Count);
			Assert.DoesNotContain(no.ToString(), Rows(u.GetUserList(), "user_no"));
			Err(ErrorCode.DeleteUser, () => u.DeleteUser(no));
		}

		[Fact]
		public void PermissionDetailHeadAndUpdate()
		{
			Permission p = new Permission();
			int general = Lib.NewUser("一般", 2), admin = Lib.NewUser("管理", 1);
			Assert.Equal(new[] { "1|管理者", "2|一般" }, Rows(p.GetPmsID(), "permission_id", "permission_name").OrderBy(s => s));
			Assert.Equal(new[] { "btnAddLine|0|1", "btnAddLine2|0|1", "pnlForm|0|1" },
				Rows(p.GetPmsDetail(general, "UserMainte"), "ctrl_id", "enabled", "write_ctrl").OrderBy(s => s));
			Assert.Equal(new[] { "btnClear|2|0", "btnClear2|2|0", "btnEntry|1|1", "btnEntry2|1|1", "pnlForm|1|1" },
				Rows(p.GetPmsDetail(admin, "NewRelease"), "ctrl_id", "enabled", "write_ctrl").OrderBy(s => s));
			Assert.All(Rows(p.GetPmsHead(1), "enabled"), s => Assert.NotEqual("0", s));
			// Administrators have 13 form rows, none with enabled 0.
			Assert.Equal(13, p.GetPmsHead(1).Rows.Count);
			Assert.Contains("2|一般|UserMainte|ユーザーメンテナンス|0", Rows(p.GetPmsHead(2), "permission_id", "permission_name", "form_id", "form_name", "enabled"));

			DataRow r = p.NewRow();
			r[0] = 2;
			r[1] = "一般";
			r[2] = "BugGraph";
			r[4] = 0;
			// Setting a form's enabled value to 0 for a permission disables all its controls, and
			// 1 restores drpProgram to 2 and pnlForm to 1.
			p.UpdatePms(r);
			Assert.Equal(new[] { "drpProgram|0", "pnlForm|0" }, Rows(p.GetPmsDetail(general, "BugGraph"), "ctrl_id", "enabled").OrderBy(s => s));
			Assert.Contains("BugGraph|0", Rows(p.GetPmsHead(2), "form_id", "enabled"));
			r[4] = 1;
			p.UpdatePms(r);
			Assert.Equal(new[] { "drpProgram|2", "pnlForm|1" }, Rows(p.GetPmsDetail(general, "BugGraph"), "ctrl_id", "enabled").OrderBy(s => s));
			r[2] = "NoSuchForm";
			// An unknown form raises the UpdateUser code.
			Err(ErrorCode.UpdateUser, () => p.UpdatePms(r));
		}
	}
}
