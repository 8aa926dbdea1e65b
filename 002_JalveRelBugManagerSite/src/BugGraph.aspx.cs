/*
 * Fills a program dropdown with a project-wide entry whose value is -1, followed by the project's
 * programs. The selected program ID is kept in Session["Graph"], which starts at -1 on the first
 * request.
 */
using System;
using System.Data;
using System.Web;
using System.Web.UI.WebControls;
using JalveRel.BugDBObjects;

namespace JalveRel.BugManagerSite {
	public class BugGraph : System.Web.UI.Page {
		protected System.Web.UI.WebControls.DropDownList drpProgram;
		protected System.Web.UI.WebControls.Panel pnlForm;

		private void Page_Load(object sender, System.EventArgs e) {
			if (IsPostBack) {
				return;
			}
			drpProgram.Items.Add(new ListItem("プロジェクト全体" , "-1"));

			Program prInstance = new Program();
			prInstance.OpenConnection();
			DataTable dt = prInstance.GetProgramList(int.Parse(Session["ProjectID"].ToString()));
			for (int i = 0; i < dt.Rows.Count; i++) {
				DataRow dr = dt.Rows[i];
				drpProgram.Items.Add(new ListItem(dr[PrgColIndex.Name] + "(" + dr[PrgColIndex.Memo] + ")" , dr[PrgColIndex.ID].ToString()));
			}
			prInstance.CloseConnection();
			// The initial value is the int -1, while later changes store the item's value string.
			Session["Graph"] = -1;

			// 各種権限のチェック
			MyPage.SetPermission(int.Parse(Session["UserNo"].ToString()), this);
		}

#region Web フォーム デザイナで生成されたコード
		override protected void OnInit(EventArgs e) {
			//
			// CODEGEN : この呼び出しは、ASP.NET Web フォーム デザイナで必要です。
			//
			InitializeComponent();
			base.OnInit(e);
		}
		
		/// <summary>
		///		デザイナ サポートに必要なメソッドです。
		///		このメソッドの内容をコード エディタで変更しないでください。
		/// </summary>
		private void InitializeComponent() {    
			this.drpProgram.SelectedIndexChanged += new System.EventHandler(this.drpProgram_SelectedIndexChanged);
			this.Load += new System.EventHandler(this.Page_Load);
		}
#endregion

		/// <summary>
		/// Overwrites the session value with the newly selected program ID, or with "-1" for the
		/// project-wide entry.
		/// </summary>
		private void drpProgram_SelectedIndexChanged(object sender, System.EventArgs e) {
			Session["Graph"] = drpProgram.SelectedItem.Value;
		}
	}
}
