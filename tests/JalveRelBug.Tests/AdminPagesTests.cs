using System;
using System.Data;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using JalveRel.BugDBObjects;
using Xunit;

namespace JalveRel.Tests
{
	// サインイン、メニュー、ようこそ、管理ページ（ユーザー・プログラム・プロジェクト・権限）とセッション終了を、
	// 起動済みのサイトに HTTP で通すテスト。前提のユーザーとプロジェクトはライブラリで作る。
	public class AdminPagesTests
	{
		static AdminPagesTests()
		{
			Lib.UseStandIn();
		}

		static string Uniq(string prefix)
		{
			return prefix + Lib.Tag();
		}

		static SiteClient Admin()
		{
			SiteClient c = new SiteClient();
			c.SignIn("admin", "admin");
			return c;
		}

		// DataList の中の入力欄の name（例: dlstUser$ctl03$txtUserID）
		static string Field(SiteClient c, string id)
		{
			return Regex.Match(c.Html, "name=\"([^\"]*\\$" + id + ")\"").Groups[1].Value;
		}

		static bool SignsIn(string id, int project)
		{
			return new SiteClient().SignIn(id, "pw", project.ToString()).Contains("window.parent.left.location.replace(\"Menu.aspx\")");
		}

		[Fact]
		public void SignInMenuProjectSwitchAndLogout()
		{
			SiteClient c = new SiteClient();
			Assert.Contains("ユーザーID/パスワード認証に失敗しました。", c.SignIn("admin", "wrong"));
			Assert.Equal("/Login.aspx", c.Url.AbsolutePath);

			// 管理者はプロジェクトなしでユーザー管理へ。メニューのプログラム管理はプロジェクト管理へ回される。
			c = Admin();
			Assert.Equal("/Secret/UserMainte.aspx", c.Url.AbsolutePath);
			c.Get("Menu.aspx");
			c.Fire("PrgMainte");
			Assert.Equal("/Secret/PrjMainte.aspx", c.Url.AbsolutePath);

			string id = Uniq("si");
			int user = Lib.NewUser(id, 2, id);
			int prj1 = Lib.NewProject(user), prj2 = Lib.NewProject(user);
			c = new SiteClient();
			Assert.Contains("window.parent.right.location.replace(\"", c.SignIn(id, "pw", prj1.ToString()));
			c.Get("Menu.aspx");
			Assert.Equal(prj1.ToString(), c.Value("drpProject"));
			c.Fire("PrgMainte");
			c.Get("Menu.aspx");
			Assert.Contains("window.parent.right.location.replace(\"Secret/PrgMainte.aspx\")", c.Fire("drpProject", "drpProject", prj2.ToString()));
			c.Get("Menu.aspx");
			Assert.Equal(prj2.ToString(), c.Value("drpProject"));

			Assert.Contains("window.parent.right.location.replace(\"Welcome.aspx\")", c.Fire("Logout"));
			c.Get("Secret/PrgMainte.aspx");
			Assert.Equal("/Login.aspx", c.Url.AbsolutePath);

			// 戻り先がほかのサイトなら既定のページへ
			c.Get("Login.aspx?ReturnUrl=" + Uri.EscapeDataString("http://example.com/"));
			Assert.Contains("window.parent.right.location.replace(\"/Welcome.aspx\")",
				c.Click("btnLogin", "drpProject", prj1.ToString(), "txtUserID", id, "txtPass", "pw"));
		}

		[Fact]
		public void WelcomeShowsVersionAndUnregistered()
		{
			string html = new SiteClient().Get("Welcome.aspx");
			Assert.Contains("<span id=\"lblVer\">2.0.1</span>", html);
			Assert.Contains("<span id=\"lblRegister\">未登録</span>", html);
		}

		[Fact]
		public void UsersAddEditAssignProjectAndDelete()
		{
			int prj = Lib.NewProject();
			string id = Uniq("um");
			SiteClient c = Admin();
			c.Click("btnAddLine");
			string[] edit = { Field(c, "txtUserID"), id, Field(c, "txtUserName"), "利用者" + id, Field(c, "drpPermission"), "2" };
			Assert.Contains("パスワード１と２が異なります。",
				c.Press(null, "保存", edit.Concat(new[] { Field(c, "txtPass"), "pw", Field(c, "txtRePass"), "px" }).ToArray()));
			c.Press(null, "保存", edit.Concat(new[] { Field(c, "txtPass"), "pw", Field(c, "txtRePass"), "pw" }).ToArray());
			Assert.Contains("利用者" + id, c.Html);
			Assert.False(SignsIn(id, prj));

			// 担当プロジェクトは ProjectList（UserMainte が開く窓）で選ぶ
			string url = Regex.Match(c.Press(">" + id + "<", "プロジェクト"), "ProjectList.aspx\\?[^\"]+").Value;
			Assert.Contains("<span id=\"lblUserID\">R&amp;D</span>", c.Get("Secret/ProjectList.aspx?UserNo=1&UserID=R%26D"));
			c.Get("Secret/" + url);
			c.Click("btnOK", "lstProject", prj.ToString());
			Assert.True(SignsIn(id, prj));

			c.Get("Secret/UserMainte.aspx");
			c.Press(">" + id + "<", "削除");
			c.Press("を削除しますか", "はい");
			Assert.DoesNotContain(">" + id + "<", c.Html);
			Assert.False(SignsIn(id, prj));
		}

		[Fact]
		public void ProgramsAddRenameAndDelete()
		{
			int prj = Lib.NewProject(1);
			string name = Uniq("p"), renamed = Uniq("q");
			SiteClient c = new SiteClient();
			c.SignIn("admin", "admin", prj.ToString());
			c.Get("Secret/PrgMainte.aspx");
			c.Click("btnAddLine");
			Assert.Contains("プログラム名が設定されていません。", c.Press(null, "保存", Field(c, "txtProgramName"), ""));
			c.Press(null, "保存", Field(c, "txtProgramName"), name, Field(c, "txtProgramMemo"), "説明");
			c.Press(name, "編集");
			c.Press(null, "保存", Field(c, "txtProgramName"), renamed);
			Assert.Equal(renamed, new Program().GetProgramList(prj).Rows.Cast<DataRow>().Single()[2]);

			c.Press(renamed, "削除");
			c.Press("を削除しますか", "はい");
			Assert.DoesNotContain(renamed, c.Html);
			Assert.Equal(0, new Program().GetProgramList(prj).Rows.Count);
		}

		[Fact]
		public void ProjectsAddRenameAssignUsersAndDelete()
		{
			// 一覧は名前順で、ページは行番号で編集する行を選ぶ。並行するテストが作るプロジェクトで行がずれないよう、先頭に並ぶ名前にする。
			string id = Uniq("pu"), name = Uniq("!a"), renamed = Uniq("!b");
			int user = Lib.NewUser(id, 2, id);
			SiteClient c = Admin();
			c.Get("Secret/PrjMainte.aspx");
			c.Click("btnAddLine");
			c.Press(null, "保存", Field(c, "txtProjectName"), name);
			c.Press(name, "編集");
			Assert.Contains("プロジェクト名を入力してください。", c.Press(null, "保存", Field(c, "txtProjectName"), ""));
			c.Press(null, "保存", Field(c, "txtProjectName"), renamed);
			Assert.Contains(renamed, c.Html);
			Assert.DoesNotContain(name, c.Html);

			// 参加ユーザーは UserList（PrjMainte が開く窓）で選ぶ
			string url = Regex.Match(c.Press(renamed, "ユーザー"), "UserList.aspx\\?[^\"]+").Value;
			int prj = int.Parse(Regex.Match(url, "PrjID=(\\d+)").Groups[1].Value);
			SiteClient w = Admin();
			Assert.Contains(">&lt;試作&gt;</span>", w.Get("Secret/UserList.aspx?PrjID=" + prj + "&PrjName=" + Uri.EscapeDataString("<試作>")));
			w.Get("Secret/" + url);
			w.Click("btnOK", "lstUsers", user.ToString());
			Assert.True(SignsIn(id, prj));

			// 削除でプロジェクトのプログラム・バグ・リリースも消える
			int prg = Lib.NewProgram(prj, "消える");
			new Bug().AddBug(Lib.BugRow(prj, prg, "消える"));
			Lib.NewRelease(prj, prg, "1.0");
			c.Press(renamed, "削除");
			c.Press("を削除しますか", "はい");
			Assert.DoesNotContain(renamed, c.Html);
			Assert.False(SignsIn(id, prj));
			Assert.Equal(0, new Program().GetProgramList(prj).Rows.Count);
			Assert.Equal(1, new Bug().GetNewBugID(prj));
			Assert.Equal(2, new Release().GetReleaseList(prj, prg).Rows.Count);	// 開始・終了の行だけ
		}

		// 権限 2 でインポート画面を不可にすると、権限 2 のユーザーにはその画面のボタンが使えない。
		[Fact]
		public void PermissionDeniedFormDisablesItsButtons()
		{
			string id = Uniq("pm");
			int prj = Lib.NewProject(Lib.NewUser(id, 2, id));
			SiteClient u = new SiteClient();
			u.SignIn(id, "pw", prj.ToString());
			Assert.DoesNotContain("disabled", u.Get("Secret/Import.aspx"));
			try
			{
				Assert.Contains("登録しました。", SetImport("不可"));
				u.Get("Secret/Import.aspx");
				Assert.Matches("name=\"btnExec\"[^>]*disabled=\"disabled\"", u.Html);
				Assert.Matches("name=\"btnExec2\"[^>]*disabled=\"disabled\"", u.Html);
			}
			finally
			{
				SetImport("可");
			}
			Assert.DoesNotContain("disabled", u.Get("Secret/Import.aspx"));
		}

		static string SetImport(string value)
		{
			SiteClient c = Admin();
			c.Get("Secret/PmsMainte.aspx");
			c.Fire("drpPmsID", "drpPmsID", "2");
			string html = c.Html.Substring(c.Html.IndexOf("インポート"));
			return c.Click("btnOK", Regex.Match(html, "name=\"([^\"]*rdoPermission)\"").Groups[1].Value, value);
		}

		// セッションが切れると Global.Session_End がそのセッションの一時ファイルを消す。
		// 待ち時間を短くするため、このテストの間だけ Web.config の timeout を 1 分にする（サイトは再起動する）。
		[Fact]
		public void SessionEndRemovesItsTempFiles()
		{
			string config = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "../../../../../002_JalveRelBugManagerSite/Web.config");
			string text = File.ReadAllText(config);
			string id = Uniq("se");
			int prj = Lib.NewProject(Lib.NewUser(id, 1, id));
			Restart(config, text.Replace("timeout=\"20\"", "timeout=\"1\""), id, prj);
			try
			{
				SiteClient c = new SiteClient();
				c.SignIn(id, "pw", prj.ToString());
				c.Get("Secret/Import.aspx");
				c.Upload("btnExec", "filXml", "se.xml", Encoding.UTF8.GetBytes("<x/>"), "drpProject", prj.ToString());
				string sid = c.Cookies.GetCookies(SiteClient.Base)["ASP.NET_SessionId"].Value;
				string file = Path.Combine("/tmp/jalverel/temp", sid + "_se.xml");
				Assert.True(File.Exists(file));
				for (int i = 0; i < 180 && File.Exists(file); i++)
					Thread.Sleep(1000);
				Assert.False(File.Exists(file));
			}
			finally
			{
				Restart(config, text, id, prj);
			}
		}

		// Web.config を置き換え、サイトが再起動して（セッションが消えて）から戻る。
		// 待たないと、次のテストのセッションが途中で消える。上書きでは変更の通知が 2 度来て 2 度再起動するので、名前を変えて置く。
		static void Restart(string config, string text, string id, int prj)
		{
			SiteClient c = new SiteClient();
			c.SignIn(id, "pw", prj.ToString());
			File.WriteAllText(config + ".new", text);
			File.Replace(config + ".new", config, null);
			Thread.Sleep(2000);	// 再起動の途中に届いた要求は 60 秒待って 504 になる
			for (int i = 0; i < 60 && c.Get("Menu.aspx").Contains("value=\"" + prj + "\""); i++)
				Thread.Sleep(500);
		}
	}
}
