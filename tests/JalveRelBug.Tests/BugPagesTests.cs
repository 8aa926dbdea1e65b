/*
 * Drives the bug pages of a running site over HTTP through SiteClient, while users, projects,
 * programs and bugs are created directly with the data-access library. Each test calls SignIn
 * first, because it fills the prj, prg and user fields that Add and the assertions read. Pages are
 * reached through Menu, then driven by clicks and postbacks on the page last held in c.Html.
 * Helpers such as Ids, Detail, Span, Option and Options scrape that HTML with regular expressions,
 * so they depend on the exact markup the pages render. Assigning c.Html back to a saved page makes
 * the next click post from that page.
 */
using System;
using System.Data;
using System.Linq;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using JalveRel.BugDBObjects;
using Xunit;

namespace JalveRel.Tests
{
	// バグ登録・添付ファイル・バグ一覧・バグ詳細・バグ検索・バージョン選択を、起動済みのサイトに HTTP で通すテスト。
	// ユーザー・プロジェクト・プログラムはライブラリで作り、ページはメニューからそれぞれのポストバックと転送で操作する。
	public class BugPagesTests
	{
		/// <summary>
		/// The static constructor runs before the first test, so the library's connection string is
		/// set before any Lib call reaches the database.
		/// </summary>
		static BugPagesTests()
		{
			Lib.UseStandIn();
		}

		/// <summary>
		/// xUnit creates a new instance for each test, so these fields belong to one test and are
		/// set by SignIn.
		/// </summary>
		int prj, prg, user;

		// 一覧表示項目・1 ページの行数・別ウィンドウを決めた新しいユーザーで、プログラム「本体」だけの新しいプロジェクトにサインインする。
		SiteClient SignIn(string items = "1,2,4,8", int pageSize = 10, string newWindow = "0")
		{
			// Tag makes the login ID unique, so repeated or parallel runs never collide on it.
			string id = "b" + Lib.Tag();
			user = Lib.NewUser("バグ", 1, id);
			User u = new User();
			DataRow r = u.GetUserInfo(user);
			// An empty column 2 leaves the stored password unchanged on UpdateUser, as
			// UserAddUpdateDeleteAndValidation shows, so signing in with "pw" still works.
			r[2] = "";
			// Columns 5, 6 and 9 are the page size, the new-window flag and the list items, as
			// read back in UserAddUpdateDeleteAndValidation.
			r[5] = pageSize;
			r[6] = newWindow;
			r[9] = items;
			u.UpdateUser(r);
			prj = Lib.NewProject(user);
			prg = Lib.NewProgram(prj, "本体");
			SiteClient c = new SiteClient();
			// Signing in carries the project ID, so every later page works on this test's project.
			c.SignIn(id, "pw", prj.ToString());
			return c;
		}

		// ライブラリでバグを足す（状態が 1 以外なら更新で変える）
		void Add(string summary, int priority = 1, int program = 0, string ver = "", string comp = "", string detail = "",
			int carer = -1, DateTime? found = null, int status = 1)
		{
			// A program of 0 means the program made by SignIn.
			DataRow r = Lib.BugRow(prj, program == 0 ? prg : program, summary);
			// Without a found date, the library stamps the current time, as CloseToNow checks in
			// BugIsAddedAsNewAndUpdateStampsCareAndCheckDates.
			if (found != null)
				r[2] = found.Value;
			r[6] = ver;
			r[7] = comp;
			r[9] = detail;
			r[14] = priority;
			r[17] = carer;
			Bug b = new Bug();
			// AddBug returns the new ID, and storing it in column 1 makes the later UpdateBug hit
			// the same bug.
			r[1] = b.AddBug(r);
			// AddBug always saves status 1, even when the row asks for 3 in the library test, so
			// any other status needs a second update.
			if (status != 1)
			{
				r[12] = status;
				b.UpdateBug(r);
			}
		}

		// 左のメニューのリンクを押す（Menu のポストバックが右のページへリダイレクトする）
		static string Menu(SiteClient c, string link)
		{
			// Fire posts back from the page just loaded, so the menu page has to be fetched first,
			// and link is the postback target.
			c.Get("Menu.aspx");
			return c.Fire(link);
		}

		// 一覧の ID 列（青い LinkButton）に並ぶバグ ID
		static int[] Ids(SiteClient c)
		{
			// Only the ID column renders links with the inline Blue style, so the result is the
			// IDs on the current page in the current sort order.
			return Regex.Matches(c.Html, "style=\"color:Blue;\">(\\d+)</a>").Cast<Match>().Select(m => int.Parse(m.Groups[1].Value)).ToArray();
		}

		// 一覧の ID のリンクを押す
		static string Detail(SiteClient c, int id)
		{
			// The quotes inside __doPostBack are HTML-encoded as &#39;, and the bug must be on the
			// page currently held in c.Html.
			return c.Fire(Regex.Match(c.Html, "__doPostBack\\(&#39;([^&]+)&#39;,&#39;&#39;\\)\" style=\"color:Blue;\">" + id + "</a>").Groups[1].Value);
		}

		static string Span(SiteClient c, string id)
		{
			// Returns the text of the element with the given id up to its first child tag, or ""
			// when no such element exists.
			return Regex.Match(c.Html, "id=\"" + id + "\"[^>]*>([^<]*)<").Groups[1].Value;
		}

		// 文字が text で始まる選択肢の値と、ListBox の選択肢の文字の一覧
		static string Option(SiteClient c, string text)
		{
			// The text is regex-escaped because file names contain dots, and the value is
			// HTML-decoded before it is posted back.
			return WebUtility.HtmlDecode(Regex.Match(c.Html, "<option [^>]*value=\"([^\"]*)\">" + Regex.Escape(text)).Groups[1].Value);
		}

		static string[] Options(SiteClient c, string name)
		{
			// Singleline lets .*? cross lines while still stopping at the first </select>, and the
			// option texts come back in page order.
			string list = Regex.Match(c.Html, "<select [^>]*name=\"" + name + "\".*?</select>", RegexOptions.Singleline).Value;
			return Regex.Matches(list, "<option [^>]*>([^<]*)</option>").Cast<Match>().Select(m => m.Groups[1].Value).ToArray();
		}

		[Fact]
		public void AddBugSavesNextIdShowsResultAndIsListed()
		{
			SiteClient c = SignIn();
			Add("前からあるバグ");
			Menu(c, "AddBug");
			// The first click has no summary and must be rejected; the second posts the fields,
			// and the new bug gets ID 2 after the library-made bug 1.
			Assert.Contains("要約が入力されていません。", c.Click("btnEntry"));
			c.Click("btnEntry", "txtSummary", "登録した要約", "txtVersion", "2.0", "drpPriority", "3", "drpCarer", user.ToString());
			Assert.Contains("<td>要約</td><td>登録した要約</td>", c.Html);
			Assert.Matches("<td>重要度</td><td>中欠陥", c.Html);
			DataRow b = new Bug().GetBug(prj, 2);
			Assert.Equal("登録した要約", b[BugColIndex.Summary]);
			Assert.Equal("2.0", b[BugColIndex.Version]);
			Assert.Equal(1, Convert.ToInt32(b[BugColIndex.StatusID]));
			Assert.Equal(user, Convert.ToInt32(b[BugColIndex.FinderID]));
			Assert.Equal(user, Convert.ToInt32(b[BugColIndex.CarerID]));
			Menu(c, "BugList");
			// With no sort chosen, the list is in ascending ID order.
			Assert.Equal(new[] { 1, 2 }, Ids(c));
			Assert.Contains("登録した要約", c.Html);
		}

		[Fact]
		public void AddBugUnregisteredStopsAfterBug100()
		{
			SiteClient c = SignIn();
			// The loop adds 99 bugs, so the page adds bug 100, and the next add is refused;
			// GetNewBugID still reads 101, so nothing was saved.
			for (int i = 1; i < 100; i++)
				Add("既存" + i);
			Menu(c, "AddBug");
			c.Click("btnEntry", "txtSummary", "100件目");
			Assert.Equal("100件目", new Bug().GetBug(prj, 100)[BugColIndex.Summary]);
			Menu(c, "AddBug");
			Assert.Contains("ライセンス未登録のため、これ以上登録できません。", c.Click("btnEntry", "txtSummary", "101件目"));
			Assert.Equal(101, new Bug().GetNewBugID(prj));
		}

		[Fact]
		public void AttachmentsAddedDeletedStoredAndDownloaded()
		{
			SiteClient c = SignIn();
			Menu(c, "AddBug");
			c.Click("btnEditAttach", "txtSummary", "添付つき");
			Assert.Matches("<form [^>]*enctype=\"multipart/form-data\"", c.Html);
			// An empty file name is rejected before anything is stored.
			Assert.Contains("ファイル名が入力されていません。", c.Upload("btnAdd", "filAttach", "", new byte[0]));
			c.Upload("btnAdd", "filAttach", "a1.txt", Encoding.ASCII.GetBytes("first file"));
			c.Upload("btnAdd", "filAttach", "a2.txt", Encoding.ASCII.GetBytes("second file"));
			c.Click("btnOK");
			Assert.Equal("添付つき", c.Value("txtSummary"));
			// Each file is only a few bytes and is listed as 0Kbyte.
			Assert.Equal(new[] { "a1.txt (0Kbyte)", "a2.txt (0Kbyte)" }, Options(c, "lstAttachment"));
			c.Click("btnEntry");
			// The attachments reach the database only when the bug itself is saved with btnEntry.
			Assert.Equal(2, new Attachment().GetAttachment(prj, 1).Rows.Count);

			// 詳細で 2 件足して 1 件消し、保存する
			Menu(c, "BugList");
			Detail(c, 1);
			c.Click("btnEditAttach");
			c.Upload("btnAdd", "filAttach", "a3.txt", Encoding.ASCII.GetBytes("third file"));
			c.Upload("btnAdd", "filAttach", "a4.txt", Encoding.ASCII.GetBytes("fourth file"));
			// a4 is selected by its option value, so only the three remaining files reach the
			// save.
			c.Click("btnDelete", "lstAttachment", Option(c, "a4.txt"));
			c.Click("btnOK");
			Assert.Equal("1", Span(c, "lblBugID"));
			string[] rest = { "a1.txt (0Kbyte)", "a2.txt (0Kbyte)", "a3.txt (0Kbyte)" };
			Assert.Equal(rest, Options(c, "lstAttachment"));
			c.Click("btnOK");
			// Column 3 of the stored rows holds the listed text, sorted here so the check ignores
			// row order.
			Assert.Equal(rest, new Attachment().GetAttachment(prj, 1).Rows.Cast<DataRow>().Select(r => r[3].ToString()).OrderBy(s => s).ToArray());

			Detail(c, 1);
			// A download replaces c.Html with the file body, so the detail page is restored before
			// the second click posts from it.
			string page = c.Html;
			Assert.Equal("first file", c.Click("btnDispAttach", "lstAttachment", Option(c, "a1.txt")));
			c.Html = page;
			Assert.Equal("third file", c.Click("btnDispAttach", "lstAttachment", Option(c, "a3.txt")));
		}

		[Fact]
		public void BugListColumnsPagingSortingFilterExportAndDetailLink()
		{
			// Items "1,2,4,8" give the ID, program-name, priority and summary columns with no
			// status, and a page size of 2 puts bug 3 alone on page 2.
			SiteClient c = SignIn("1,2,4,8", 2);
			int other = Lib.NewProgram(prj, "別物");
			Add("list-b", 3);
			Add("list-c", 1, other);
			Add("list-a", 2);
			Menu(c, "BugList");
			Assert.Matches("(?s)>ID</a><img [^>]*src=\"../images/SortAsc.jpg\".*>プログラム名</a>.*>重要度</a>.*>要約</a>", c.Html);
			Assert.DoesNotContain(">状態</a>", c.Html);
			Assert.Equal(new[] { 1, 2 }, Ids(c));
			c.Press(null, "2");
			Assert.Equal(new[] { 3 }, Ids(c));

			// 同じ列をもう一度押すと降順、別の列は昇順から。矢印の画像はその列に付く
			c.Press(null, "ID");
			Assert.Equal(new[] { 1 }, Ids(c));
			Assert.Contains(">ID</a><img src=\"../images/SortDesc.jpg\"", c.Html);
			byte[] jpeg = new WebClient().DownloadData(new Uri(c.Url, "../images/SortDesc.jpg"));
			// FF D8 is the start marker of a JPEG file.
			Assert.Equal(new byte[] { 0xFF, 0xD8 }, jpeg.Take(2).ToArray());
			c.Press(null, "要約");
			Assert.Equal(new[] { 2 }, Ids(c));
			Assert.Contains(">要約</a><img src=\"../images/SortAsc.jpg\"", c.Html);

			// The filter list holds a blank entry followed by the program names in sorted order.
			Assert.Equal(new[] { "", "別物", "本体" }, Options(c, "Filter1"));
			c.Fire("Filter1", "Filter1", "別物");
			Assert.Equal(new[] { 2 }, Ids(c));
			string page = c.Html;
			// The export holds only the filtered rows, and Body is the raw response, decoded as
			// code page 932.
			string xls = c.Click("btnExpXls");
			Assert.Contains("id=\"dgrdExcel\"", xls);
			Assert.Contains("list-c", xls);
			// 見出しの日本語が Shift-JIS で届く
			Assert.Contains(">プログラム名<", Encoding.GetEncoding(932).GetString(c.Body));
			Assert.DoesNotContain("list-a", xls);
			c.Html = page;

			Detail(c, 2);
			Assert.EndsWith("/Secret/BugDetail.aspx?BugID=2", c.Url.PathAndQuery);
			Assert.Equal("list-c", c.Value("txtSummary"));
		}

		/// <summary>
		/// With the new-window option, clicking an ID keeps the list page and emits window.open;
		/// Cancel on the detail page then closes the window.
		/// </summary>
		[Fact]
		public void BugListIdOpensNewWindowWhenUserOptionSaysSo()
		{
			SiteClient c = SignIn(newWindow: "1");
			Add("別窓");
			Menu(c, "BugList");
			Detail(c, 1);
			Assert.EndsWith("/Secret/BugList.aspx", c.Url.AbsolutePath);
			Assert.Contains("window.open(\"BugDetail.aspx?BugID=1\", \"BugDetail1\"", c.Html);
			c.Get("Secret/BugDetail.aspx?BugID=1");
			Assert.Contains("window.close();", c.Click("btnCancel"));
		}

		[Fact]
		public void BugDetailSavesStampsStepsAndReturnsToListPage()
		{
			SiteClient c = SignIn(pageSize: 2);
			for (int i = 1; i <= 3; i++)
				Add("詳細" + i, detail: "本文" + i);
			Menu(c, "BugList");
			c.Press(null, "2");
			Detail(c, 3);
			// 複数行の欄は開始タグ直後の改行（ブラウザが読み捨てる）のすぐ後に本文
			Assert.Matches("name=\"txtDetail\" id=\"txtDetail\">\r?\n本文3</textarea>", c.Html);
			c.Press(null, "前へ");
			Assert.Equal("2", Span(c, "lblBugID"));
			Assert.Equal("詳細2", c.Value("txtSummary"));
			c.Press(null, "次へ");
			Assert.Equal("3", Span(c, "lblBugID"));

			Assert.Contains("対処に要した時間が正しくありません。（数値以外）", c.Click("btnOK", "txtCareClocking", "abc"));
			// Saving returns to list page 2, which holds bug 3, and status 4 stamps the care date
			// but not the check date.
			c.Click("btnOK", "txtCareClocking", "2.5", "drpStatus", "4", "txtSummary", "直した");
			Assert.Equal(new[] { 3 }, Ids(c));
			DataRow b = new Bug().GetBug(prj, 3);
			Assert.Equal("直した", b[BugColIndex.Summary]);
			Assert.Equal(2.5f, Convert.ToSingle(b[BugColIndex.CareClocking]));
			DateTime cared = (DateTime)b[BugColIndex.CareDate];
			Assert.Equal(DBNull.Value, b[BugColIndex.CheckDate]);

			Detail(c, 3);
			Assert.Equal(cared.ToString("yyyy/MM/dd HH:mm:ss"), Span(c, "lblCareDate"));
			// Status 5 with rdoOK stamps the check date and sets the OK flag to "1" while keeping
			// the care date.
			c.Click("btnOK2", "drpStatus", "5", "grpCheck", "rdoOK");
			b = new Bug().GetBug(prj, 3);
			Assert.NotEqual(DBNull.Value, b[BugColIndex.CheckDate]);
			Assert.Equal("1", b[BugColIndex.OkFlg].ToString());
			Assert.Equal(cared, b[BugColIndex.CareDate]);

			// 保存で検索結果から外れて空になった一覧へも戻る
			Assert.Equal(new[] { 3 }, Ids(Search(c, "lstStatus", "5")));
			Detail(c, 3);
			// The saved list re-runs the status-5 search, so bug 3 drops out; the empty list still
			// renders its export button.
			c.Click("btnOK", "drpStatus", "4");
			Assert.Empty(Ids(c));
			Assert.Contains("name=\"btnExpXls\"", c.Html);
		}

		[Fact]
		public void SearchNarrowsListByEachCriterion()
		{
			SiteClient c = SignIn();
			int other = Lib.NewProgram(prj, "別物");
			DateTime month = new DateTime(DateTime.Today.Year, DateTime.Today.Month, 1);
			// Bug 1 has priority 1, status 1 and a carer; bug 2 has priority 4, status 4, another
			// program and no carer; bug 3 has priority 2 and status 5.
			Add("赤い 画面", 1, prg, "1.0", "core", "落ちる", user, month.AddDays(2));
			Add("青い 画面", 4, other, "2.0", "ui", "止まる", -1, month.AddDays(-20), 4);
			Add("赤い 印刷 k37", 2, prg, "1.0", "ui", "", user, month.AddDays(9), 5);

			Assert.Contains("バグIDが正しくありません。（数値以外）", Search(c, "txtBugID1", "x").Html);
			Assert.Equal(new[] { 2, 3 }, Ids(Search(c, "txtBugID1", "2", "txtBugID2", "3")));
			Assert.Equal(new[] { 2 }, Ids(Search(c, "drpProgram", other.ToString())));
			Assert.Equal(new[] { 1, 3 }, Ids(Search(c, "txtVersion", "1.0")));
			Assert.Equal(new[] { 2, 3 }, Ids(Search(c, "txtComponent", "ui")));
			Assert.Equal(new[] { 1 }, Ids(Search(c, "txtSummary", "赤い 画面")));
			Assert.Equal(new[] { 1, 2, 3 }, Ids(Search(c, "txtSummary", "赤い 画面", "grpSummary", "rdoOR")));
			Assert.Equal(new[] { 3 }, Ids(Search(c, "txtSummary", "K37")));
			Assert.Equal(new[] { 2 }, Ids(Search(c, "txtDetail", "止まる")));
			Assert.Equal(new[] { 1, 3 }, Ids(Search(c, "drpCarer", user.ToString())));
			Assert.Equal(new[] { 2 }, Ids(Search(c, "chkCarerIsNull", "on")));
			Assert.Equal(new[] { 1, 2 }, Ids(Search(c, "lstPriority", "1", "lstPriority", "4")));
			Assert.Equal(new[] { 2, 3 }, Ids(Search(c, "lstStatus", "4", "lstStatus", "5")));
			// drpXDay 0 keeps only bugs 2 and 3, the two updated after being added.
			Assert.Equal(new[] { 2, 3 }, Ids(Search(c, "drpXDay", "0")));

			// 発生日時は今月のカレンダーの日付を押して選ぶ（引数は 2000/01/01 からの日数）
			Menu(c, "SearchBug");
			// The calendar postback argument is a day count, and selecting from the first to the
			// last day of this month leaves out bug 2, found 20 days before.
			c.Click(null, "__EVENTTARGET", "calFindDate1", "__EVENTARGUMENT", Day(month));
			c.Click(null, "__EVENTTARGET", "calFindDate2", "__EVENTARGUMENT", Day(month.AddMonths(1).AddDays(-1)));
			c.Click("btnSearch");
			Assert.Equal(new[] { 1, 3 }, Ids(c));
		}

		/// <summary>
		/// Days since 2000-01-01; for example, 2000-01-31 gives "30".
		/// </summary>
		static string Day(DateTime d)
		{
			return (d - new DateTime(2000, 1, 1)).Days.ToString();
		}

		static SiteClient Search(SiteClient c, params string[] fields)
		{
			// Loading the search page fresh each time keeps criteria from an earlier search out of
			// the post.
			Menu(c, "SearchBug");
			c.Click("btnSearch", fields);
			return c;
		}

		[Fact]
		public void VersionButtonOpensListAndOkFillsCallingPageFields()
		{
			SiteClient c = SignIn();
			Lib.NewRelease(prj, prg, "1.0");
			Lib.NewRelease(prj, prg, "1.1");
			Add("版", comp: "core");
			foreach (string page in new[] { "AddBug", "SearchBug", "BugDetail" })
			{
				if (page == "BugDetail")
				{
					Menu(c, "BugList");
					Detail(c, 1);
				}
				else
					Menu(c, page);
				string form = c.Html;
				c.Click("btnRefVersion", "drpProgram", prg.ToString());
				// ObjName1 and ObjName2 name the caller's form and field, which the version window
				// writes back into.
				string url = "VersionList.aspx?ProgramID=" + prg + "&ObjName1=" + page + ".txtVersion&ObjName2=" + page + ".txtComponent";
				Assert.Contains("window.open(\"" + url + "\"", c.Html);
				// 子画面の OK が書き込む window.opener.document[フォーム名][項目名] が呼び出し元にあること
				Assert.Matches("<form [^>]*name=\"" + page + "\"", form);
				Assert.Matches("<input [^>]*name=\"txtVersion\"", form);
				Assert.Matches("<input [^>]*name=\"txtComponent\"", form);

				c.Get("Secret/" + url);
				// Versions are listed newest first, and components come from the project's
				// existing bugs.
				Assert.Equal(new[] { "1.1", "1.0" }, Options(c, "drpVersion"));
				Assert.Equal(new[] { "core" }, Options(c, "drpComponent"));
				c.Click("btnOK", "drpVersion", "1.0");
				Assert.Contains("window.opener.document[\"" + page + "\"][\"txtVersion\"].value = \"1.0\";", c.Html);
				Assert.Contains("window.opener.document[\"" + page + "\"][\"txtComponent\"].value = \"core\";", c.Html);
			}
		}
	}
}
