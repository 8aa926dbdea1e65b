/*
 * Shows the login form and signs users in. The first GET fills the project drop-down. A login
 * click checks the user ID and password against the chosen project with Account.IsAuthenticate. It
 * then copies the user's number and display settings into session state, under names that match
 * the constants in My. Project ID -1 sends the user to Secret/UserMainte.aspx; any other project
 * returns a script that reloads both frames of the parent frameset.
 */
using System;
using System.Data;
using System.Web;
using System.Web.Security;
using System.Web.SessionState;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;

using JalveRel.BugDBObjects;

namespace JalveRel.BugManagerSite
{
	/// <summary>
	/// Login の概要の説明です。
	/// </summary>
	public class Login : System.Web.UI.Page
	{
		protected System.Web.UI.WebControls.Label lblErrMsg;
		protected System.Web.UI.WebControls.DropDownList drpProject;
		protected System.Web.UI.WebControls.TextBox txtUserID;
		protected System.Web.UI.WebControls.TextBox txtPass;
		protected System.Web.UI.WebControls.CheckBox chkCookie;
		protected System.Web.UI.WebControls.Button btnLogin;

		#region Web フォーム デザイナで生成されたコード
		override protected void OnInit(EventArgs e)
		{
			//
			// CODEGEN: この呼び出しは、ASP.NET Web フォーム デザイナで必要です。
			//
			InitializeComponent();
			base.OnInit(e);
		}
		
		/// <summary>
		/// デザイナ サポートに必要なメソッドです。このメソッドの内容を、
		/// コード エディタで変更しないでください。
		/// </summary>
		private void InitializeComponent()
		{    
			this.btnLogin.Click += new System.EventHandler(this.btnLogin_Click);
			this.Load += new System.EventHandler(this.Page_Load);
		}
		#endregion

		private void Page_Load(object sender, System.EventArgs e)
		{
			// Postbacks skip the reload, and the drop-down keeps its items through view state.
			if (IsPostBack) return;

			lblErrMsg.Visible = false;
			chkCookie.Visible = false;

			// プロジェクトリスト取得
			Project p = new Project();
			p.OpenConnection();
			DataTable tbl = p.GetProjectList(true);
			for(int i=0; i<tbl.Rows.Count; i++)
			{
				DataRow row = tbl.Rows[i];
				// Item text is the project name and the value is its ID, which btnLogin_Click
				// parses as an int.
				drpProject.Items.Add(new ListItem(row[PrjColIndex.Name].ToString(), row[PrjColIndex.ID].ToString()));
			}
			p.CloseConnection();
		}

		private void btnLogin_Click(object sender, System.EventArgs e)
		{
			Account a = new Account();
			// SelectedItem is null when the list is empty, so this needs at least one project in
			// the list.
			int key = int.Parse(drpProject.SelectedItem.Value);
			if(a.IsAuthenticate(key, txtUserID.Text, txtPass.Text))
			{
				User u = new User();
				int userNo = u.GetUserNoByID(txtUserID.Text);

				// ログイン成功
				// セッションにキー一覧を登録
				DataRow userInfo = u.GetUserInfo(userNo);

				Session["ProjectID"] = key;
				Session["UserNo"] = userNo;

				Session["PageSize"] = userInfo[UsrColIndex.PageSize];
				Session["NewWindows"] = userInfo[UsrColIndex.NewWindow];
				Session["BugListItems"] = userInfo[UsrColIndex.BugListItems];
				
				if(key == -1)	// 管理者はメニューに行かないで直接登録ページへ。
				{
					// The admin cookie is never persistent, whatever chkCookie says.
					FormsAuthentication.SetAuthCookie(txtUserID.Text, false);
					Response.Redirect("Secret/UserMainte.aspx");
				}
				else		// BugManagerへの通常ログイン
				{
					FormsAuthentication.SetAuthCookie(txtUserID.Text, chkCookie.Checked);
					// 戻り先はこのサイトの中だけ
					string url = FormsAuthentication.GetRedirectUrl(txtUserID.Text, chkCookie.Checked);
					// A relative return URL resolves against the current request; a return URL
					// that names another host is replaced by DefaultUrl.
					if (new Uri(Request.Url, url).Host != Request.Url.Host)
						url = FormsAuthentication.DefaultUrl;
					
					string str = "<SCRIPT LANGUAGE=\"JavaScript\">\n";
					str += "<!--\n";
					str += "window.parent.left.location.replace(\"Menu.aspx\");\n";
					// JavaScriptStringEncode keeps quotes in the URL from ending the string
					// literal.
					str += "window.parent.right.location.replace(\"" + HttpUtility.JavaScriptStringEncode(url) + "\");\n";
					str += "//-->\n";
					str += "</SCRIPT>\n";
					RegisterClientScriptBlock("btnLogin", str);
				}
			}
			else
			{
				//NG
				lblErrMsg.Text = "ユーザーID/パスワード認証に失敗しました。";
				lblErrMsg.Visible = true;
			}
		}
	}
}
