/*
 * Popup that edits which users belong to a project. The first GET lists every user, preselects the
 * members that Project.GetUserListByPrj returns for the PrjID query value, and applies page
 * permissions. OK sends one entry per list item to Project.UpdateUserInProject and closes the
 * window; Clear only deselects.
 */
using System;
using System.Data;
using System.Web;
using System.Web.SessionState;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;

using JalveRel.BugDBObjects;

namespace JalveRel.BugManagerSite
{
	/// <summary>
	/// UserList の概要の説明です。
	/// </summary>
	public class UserList : System.Web.UI.Page
	{
		protected System.Web.UI.WebControls.Button btnClear;
		protected System.Web.UI.WebControls.Label lblProjectName;
		protected System.Web.UI.WebControls.Button btnCancel;
		protected System.Web.UI.WebControls.Button btnOK;
		protected System.Web.UI.WebControls.Label lblProjectID;
		protected System.Web.UI.WebControls.ListBox lstUsers;

		private void Page_Load(object sender, System.EventArgs e)
		{
			if (IsPostBack) return;

			// Cancel closes the popup on the client.
			btnCancel.Attributes["OnClick"] = "window.close();";

			// プロジェクトユーザー一覧取得
			User u = new User();
			u.OpenConnection();
			DataTable tbl = u.GetUserList();
			for(int i=0; i<tbl.Rows.Count; i++)
			{
				DataRow row = tbl.Rows[i];
				// Text reads ID(Name); the value is the user number that btnOK_Click parses.
				lstUsers.Items.Add(new ListItem(
					row[UsrColIndex.ID].ToString() + "(" + row[UsrColIndex.Name].ToString() + ")",
					row[UsrColIndex.No].ToString()));
			}
			u.CloseConnection();

			// PrjName arrives URL-encoded and is HTML-encoded before display.
			lblProjectName.Text = Server.HtmlEncode(Server.UrlDecode(Request["PrjName"].ToString()));
			lblProjectID.Text = Request["PrjID"].ToString();

			Project p = new Project();
			tbl = p.GetUserListByPrj(int.Parse(lblProjectID.Text));
			for(int i=0; i<tbl.Rows.Count; i++)
			{
				// Each call adds one member to the selection.
				My.SetListIndex(lstUsers, tbl.Rows[i][UsrColIndex.No].ToString());
			}

			MyPage.SetPermission(int.Parse(Session["UserNo"].ToString()), this);
		}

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
			this.btnClear.Click += new System.EventHandler(this.btnClear_Click);
			this.btnOK.Click += new System.EventHandler(this.btnOK_Click);
			this.Load += new System.EventHandler(this.Page_Load);

		}
		#endregion

		private void btnOK_Click(object sender, System.EventArgs e)
		{
			// ポストされたリストの取得
			int[] users = new int[lstUsers.Items.Count];

			for(int i=0; i<lstUsers.Items.Count; i++)
			{
				if(lstUsers.Items[i].Selected)
				{
					users[i] = int.Parse(lstUsers.Items[i].Value);
				}
				else
				{
					// Unselected items become -1 so positions match list order: three users with
					// only the second, number 7, selected give [-1, 7, -1].
					users[i] = -1;
				}
			}

			Project p = new Project();
			p.UpdateUserInProject(int.Parse(lblProjectID.Text), users);

			// × を押したのと同じ挙動を親に返す。
			string str = "<SCRIPT LANGUAGE=\"JavaScript\">\n";
			str += "<!--\n";
			str += "window.close();\n";
			str += "//-->\n";
			str += "</SCRIPT>\n";
			RegisterClientScriptBlock("btnOK", str);
		}

		private void btnClear_Click(object sender, System.EventArgs e)
		{
			// リスト選択をクリアする。
			for(int i=0; i<lstUsers.Items.Count; i++)
				lstUsers.Items[i].Selected = false;
		}
	}
}
