/*
 * Shows every project in a list box, preselects the projects already assigned to the user named by
 * the UserNo and UserID request values, and saves the chosen set for that user when OK is pressed.
 * Page_Load fills the controls only on the first request, and it keeps the user number in
 * lblUserNo so that btnOK_Click can read it back on the postback. The OK and Cancel paths both end
 * by closing the browser window, OK through a registered client script and Cancel directly on the
 * client.
 */
using System;
using System.Data;
using System.Web;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using JalveRel.BugDBObjects;

namespace JalveRel.BugManagerSite
{
	/// <summary>
	/// ProjectList の概要の説明です。
	/// </summary>
	public class ProjectList : System.Web.UI.Page
	{
		protected System.Web.UI.WebControls.ListBox lstProject;
		protected System.Web.UI.WebControls.Label lblUserID;
		protected System.Web.UI.WebControls.Button btnClear;
		protected System.Web.UI.WebControls.Button btnOK;
		protected System.Web.UI.WebControls.Button btnCancel;
		protected System.Web.UI.WebControls.Label lblUserNo;
	
		private void Page_Load(object sender, System.EventArgs e)
		{

			// ページがポストバックされる度に 1 行ずつ追加していってはいけないので
			if (IsPostBack)
				return;

			// Cancel is handled only in the browser, so pressing it never posts back or saves
			// anything.
			btnCancel.Attributes["OnClick"] = "window.close();";

			// プロジェクトリスト
			Project cProject = new Project();
			cProject.OpenConnection();
			DataTable dtProject = cProject.GetProjectList();
			for (int i = 0; i < dtProject.Rows.Count; i++)
			{
				DataRow dr = dtProject.Rows[i];
				
				// リストボックス(プロジェクト)
				lstProject.Items.Add(new ListItem(dr[PrjColIndex.Name].ToString(), dr[PrjColIndex.ID].ToString()));
			}
			cProject.CloseConnection();

			// The user number is kept in the label so that btnOK_Click can read it again on a
			// postback, when the request may no longer carry it.
			lblUserNo.Text = Request["UserNo"].ToString();
			// The UserID value is URL-decoded for display and then HTML-encoded before it is put
			// into the page.
			lblUserID.Text = Server.HtmlEncode(Server.UrlDecode(Request["UserID"].ToString()));

			//担当プロジェクト
			User cUser = new User();
			dtProject = cUser.GetProjectListByUser(int.Parse(lblUserNo.Text));
			// Each project already assigned to the user selects the list item whose value matches
			// that project's ID.
			for ( int row=0; row<dtProject.Rows.Count; row++ )
			{
				// リストボックス(プロジェクト)
				My.SetListIndex(lstProject, dtProject.Rows[row][PrjColIndex.ID].ToString());
			}

		}

		#region Web Form デザイナで生成されたコード 
		override protected void OnInit(EventArgs e)
		{
			//
			// コード デザイナ サポートに必要な InitializeComponent メソッドです。
			// このメソッドの内容をコード エディタで変更しないでください。
			//
			InitializeComponent();
			base.OnInit(e);
		}
		
		/// <summary>
		/// デザイナ サポートに必要なメソッドです。
		/// このメソッドの内容をコード エディタで変更しないでください。
		/// </summary>
		private void InitializeComponent()
		{    
			this.btnClear.Click += new System.EventHandler(this.btnClear_Click);
			this.btnOK.Click += new System.EventHandler(this.btnOK_Click);
			this.Load += new System.EventHandler(this.Page_Load);

		}
		#endregion

		/// <summary>
		/// btnOK_Click
		/// 
		/// <<Event handler>>
		/// OKボタンをクリックされた時の処理
		/// </summary>
		private void btnOK_Click(object sender, System.EventArgs e)
		{
			// The array has one slot per list item, in the same order as the items; for example,
			// three items with only the second one selected give {-1, id2, -1}.
			int[] stTarget = new int[lstProject.Items.Count];

			// プロジェクトリスト
			for (int row=0; row<lstProject.Items.Count; row++)
			{
				// 選択されていたら
				if ( lstProject.Items[row].Selected )
				{
					// プロジェクトNoを取得
					stTarget[row] = int.Parse(lstProject.Items[row].Value);
				}
				else
				{
					// -1 marks a project that is not selected, so the array length always equals
					// the number of items in the list.
					stTarget[row] = -1;
				}
			}

			// DB変更処理
			User cUser = new User();
			// The user number comes from the label set in Page_Load, because this handler runs on
			// a postback where that code returned early.
			cUser.UpdateUserInProject(int.Parse(lblUserNo.Text), stTarget);

			//クライアントスクリプト生成
			string		scptBuf  = "<SCRIPT LANGUAGE=\"JavaScript\">\n";
			// Once the response loads, this script closes the window, after the update above has
			// finished.
			scptBuf += "<!--\n";
			scptBuf += "window.close();\n";
			scptBuf += "//-->\n";
			scptBuf += "</SCRIPT>\n";

			//スクリプトの追加
			RegisterClientScriptBlock("btnOK", scptBuf);

		}

		/// <summary>
		/// btnClear_Click
		/// 
		/// <<Event handler>>
		/// リセットボタンをクリックされた時の処理
		/// </summary>
		private void btnClear_Click(object sender, System.EventArgs e)
		{
			// プロジェクトリスト
			for (int row=0; row<lstProject.Items.Count; row++)
			{
				// This clears the selection on the server only; nothing is saved until OK is
				// pressed.
				lstProject.Items[row].Selected = false;
			}
		}
	}
}
