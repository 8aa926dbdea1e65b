/*
 * Builds the left-frame navigation menu. On load it fills a project drop-down with the signed-in
 * user's projects. Each link handler stores its target page in Session["CurrentURL"] and then
 * redirects there. Most handlers first call IsSelectedProject, which sends the user to project
 * maintenance instead while Session["ProjectID"] is -1. Changing the project or logging out emits
 * script that reloads both the right and left frames of the parent frameset, and the project
 * change reads CurrentURL back to choose the right-hand page.
 */
namespace JalveRel.BugManagerSite
{
    using System;
    using System.Data;
    using System.Web;
    using System.Web.Security;
    using System.Web.SessionState;
    using System.Web.UI;
    using System.Web.UI.WebControls;
    using System.Web.UI.HtmlControls;
    using JalveRel.BugDBObjects;

    /// <summary>
    ///		Menu の概要の説明です。
    /// </summary>
    public class Menu : System.Web.UI.Page
    {
        protected System.Web.UI.WebControls.LinkButton AddBug;
		protected System.Web.UI.WebControls.LinkButton BugList;
        protected System.Web.UI.WebControls.LinkButton SearchBug;
		protected System.Web.UI.WebControls.LinkButton UserMainte;
        protected System.Web.UI.WebControls.LinkButton PrgMainte;
        protected System.Web.UI.WebControls.LinkButton AddRelease;
		protected System.Web.UI.WebControls.LinkButton lbtLogout;
        protected System.Web.UI.WebControls.LinkButton lbtManHour;
        protected System.Web.UI.WebControls.LinkButton BugGraph;
		protected System.Web.UI.WebControls.LinkButton Logout;
		protected System.Web.UI.WebControls.LinkButton PrjMainte;
		protected System.Web.UI.WebControls.LinkButton Option;
		protected System.Web.UI.WebControls.ImageButton Help;
		protected System.Web.UI.WebControls.HyperLink HyperLink2;
		protected System.Web.UI.WebControls.HyperLink lnkHelp;
		protected System.Web.UI.WebControls.HyperLink lnkSupport;
		protected System.Web.UI.WebControls.LinkButton Import;
        protected System.Web.UI.WebControls.LinkButton PmsMainte;
        protected System.Web.UI.WebControls.DropDownList drpProject;
		protected System.Web.UI.WebControls.LinkButton ReleaseLog;
	
		private void Page_Load(object sender, System.EventArgs e)
		{
            // Without both session values nothing is filled, so the menu renders with an empty
            // project list until a later load finds them.
            if (Session["ProjectID"] == null || Session["UserNo"] == null)
				return;
			// The list is built only while empty, so repeated loads and postbacks do not append
			// duplicate items.
			if (drpProject.Items.Count == 0)
			{
				Project oPrj = new Project();
				DataTable dt = oPrj.GetProjectListByUser((int)Session["UserNo"]);
				for (int r=0; r<dt.Rows.Count; r ++)
				{
					DataRow aRow = dt.Rows[r];
					// Each row becomes one item, with the project name as its text and its ID as
					// its value; the selection handler parses that value back to an int.
					drpProject.Items.Add(new ListItem(aRow[PrjColIndex.Name].ToString(), aRow[PrjColIndex.ID].ToString()));
				}
                My.SetListIndex(drpProject, Session["ProjectID"].ToString());
			}
		}

		#region Web フォーム デザイナで生成されたコード
		override protected void OnInit(EventArgs e)
		{
			//
			// CODEGEN : この呼び出しは、ASP.NET Web フォーム デザイナで必要です。
			//
			InitializeComponent();
			base.OnInit(e);
		}
		
		/// <summary>
		///		デザイナ サポートに必要なメソッドです。このメソッドの内容を、
		///		コード エディタで変更しないでください。
		/// </summary>
		private void InitializeComponent()
		{
            this.drpProject.SelectedIndexChanged += new System.EventHandler(this.drpProject_SelectedIndexChanged);
            this.AddBug.Click += new System.EventHandler(this.AddBug_Click);
            this.BugList.Click += new System.EventHandler(this.BugList_Click);
            this.SearchBug.Click += new System.EventHandler(this.SearchBug_Click);
            this.BugGraph.Click += new System.EventHandler(this.BugGraph_Click);
            this.lbtManHour.Click += new System.EventHandler(this.lbtManHour_Click);
            this.AddRelease.Click += new System.EventHandler(this.AddRelease_Click);
            this.ReleaseLog.Click += new System.EventHandler(this.ReleaseLog_Click);
            this.UserMainte.Click += new System.EventHandler(this.UserMainte_Click);
            this.PrgMainte.Click += new System.EventHandler(this.PrgMainte_Click);
            this.PrjMainte.Click += new System.EventHandler(this.PrjMainte_Click);
            this.PmsMainte.Click += new System.EventHandler(this.PmsMainte_Click);
            this.Option.Click += new System.EventHandler(this.Option_Click);
            this.Logout.Click += new System.EventHandler(this.Logout_Click);
			this.Import.Click += new System.EventHandler(this.Import_Click);
            this.Load += new System.EventHandler(this.Page_Load);

        }
		#endregion

        /// <summary>
        /// プロジェクトが選択されているかどうかをチェックする.
        /// </summary>
        /// <returns>True: 選択されている</returns>
        private bool IsSelectedProject()
        {
            try
            {
                // A ProjectID of -1 means no project is chosen. A missing or non-numeric value
                // throws, is caught, and the method returns true.
                if (int.Parse(Session["ProjectID"].ToString()) == -1)
                {
                    Session["CurrentURL"] = "Secret/PrjMainte.aspx";
                    // The response is not ended here: an abort inside this try is not always
                    // rethrown on Mono, and the caller's own redirect would then replace this one.
                    Response.Redirect("Secret/PrjMainte.aspx", false);
                    // Returning false tells the caller to skip its own redirect, so the project
                    // maintenance page set just above stays the destination.
                    return false;
                }
            }
            catch
            {
            }
            return true;
        }

		private void AddBug_Click(object sender, System.EventArgs e)
		{
            // This guard is shared by most links: with no project chosen, IsSelectedProject has
            // already issued its redirect, and this branch is skipped.
            if (IsSelectedProject() == true)
            {
                // Storing CurrentURL before redirecting lets a later project change reopen this
                // same page in the right frame.
                Session["CurrentURL"] = "Secret/AddBug.aspx";
                Response.Redirect("Secret/AddBug.aspx");
            }
		}

		private void BugList_Click(object sender, System.EventArgs e)
		{
            if (IsSelectedProject() == true)
            {
                // SearchKey is removed here, and not in the search handler, so no key from an
                // earlier search remains in the session when the list opens.
                Session.Remove("SearchKey");
                Session["CurrentURL"] = "Secret/BugList.aspx";
                Response.Redirect("Secret/BugList.aspx");
            }
		}

        private void SearchBug_Click(object sender, System.EventArgs e)
        {
            if (IsSelectedProject() == true)
            {
                Session["CurrentURL"] = "Secret/SearchBug.aspx";
                Response.Redirect("Secret/SearchBug.aspx");
            }
        }

        private void AddRelease_Click(object sender, System.EventArgs e)
        {
            if (IsSelectedProject() == true)
            {
                Session["CurrentURL"] = "Secret/NewRelease.aspx";
                Response.Redirect("Secret/NewRelease.aspx");
            }
        }

		private void ReleaseLog_Click(object sender, System.EventArgs e)
		{
            if (IsSelectedProject() == true)
            {
                Session["CurrentURL"] = "Secret/ReleaseLog.aspx";
                Response.Redirect("Secret/ReleaseLog.aspx");
            }
		}

		private void UserMainte_Click(object sender, System.EventArgs e)
		{
            // This link has no IsSelectedProject guard, so it opens even while ProjectID is -1.
            Session["CurrentURL"] = "Secret/UserMainte.aspx";
			Response.Redirect("Secret/UserMainte.aspx");
		}

		private void PrgMainte_Click(object sender, System.EventArgs e)
		{
            if (IsSelectedProject() == true)
            {
                Session["CurrentURL"] = "Secret/PrgMainte.aspx";
                Response.Redirect("Secret/PrgMainte.aspx");
            }
		}

        private void BugGraph_Click(object sender, System.EventArgs e)
        {
            if (IsSelectedProject() == true)
            {
                Session["CurrentURL"] = "Secret/BugGraph.aspx";
                Response.Redirect("Secret/BugGraph.aspx");
            }
        }

        private void lbtManHour_Click(object sender, System.EventArgs e)
        {
            if (IsSelectedProject() == true)
            {
                Session["CurrentURL"] = "Secret/SumManHour.aspx";
                Response.Redirect("Secret/SumManHour.aspx");
            }
        }

		private void Logout_Click(object sender, System.EventArgs e)
		{
			// Left Side
			Session.Remove("ProjectID");
			// Sign-out follows the removal of ProjectID. Clearing the list makes the next load
			// rebuild it, but only once the session again holds ProjectID and UserNo.
			FormsAuthentication.SignOut();
			drpProject.Items.Clear();
			
			// Rigth Side
			Session["CurrentURL"] = "Welcome.aspx";
			// Instead of redirecting, the postback returns script that replaces the parent's right
			// frame with Welcome.aspx and reloads this menu in the left frame.
			string script  = "<SCRIPT LANGUAGE=\"JavaScript\">\n";
			script += "<!--\n";
			script += "window.parent.right.location.replace(\"Welcome.aspx\");\n";
			script += "window.parent.left.location.replace(\"Menu.aspx\");\n";
			script += "//-->\n";
			script += "</SCRIPT>\n";
			this.RegisterClientScriptBlock("Logout", script);
		}

		private void PrjMainte_Click(object sender, System.EventArgs e)
		{
            // This link also skips the project check; it is the page IsSelectedProject sends users
            // to when no project is chosen.
            Session["CurrentURL"] = "Secret/PrjMainte.aspx";
			Response.Redirect("Secret/PrjMainte.aspx");
		}

		private void Option_Click(object sender, System.EventArgs e)
		{
            if (IsSelectedProject() == true)
            {
                Session["CurrentURL"] = "Secret/Option.aspx";
                Response.Redirect("Secret/Option.aspx");
            }
		}

		private void Import_Click(object sender, System.EventArgs e)
		{
            if (IsSelectedProject() == true)
            {
                Session["CurrentURL"] = "Secret/Import.aspx";
                Response.Redirect("Secret/Import.aspx");
            }
		}

        private void PmsMainte_Click(object sender, System.EventArgs e)
        {
            if (IsSelectedProject() == true)
            {
                Session["CurrentURL"] = "Secret/PmsMainte.aspx";
                Response.Redirect("Secret/PmsMainte.aspx");
            }
        }

        private void drpProject_SelectedIndexChanged(object sender, System.EventArgs e)
        {
            // The cast requires ProjectID to already hold an int. The session is written only when
            // the chosen item's value differs; for example, switching from item value 3 to 5
            // stores 5.
            if ((int)Session["ProjectID"] != int.Parse(drpProject.Items[drpProject.SelectedIndex].Value))
            {
                Session["ProjectID"] = int.Parse(drpProject.Items[drpProject.SelectedIndex].Value);
            }
            
            string script  = "<SCRIPT LANGUAGE=\"JavaScript\">\n";
            script += "<!--\n";
            // The right frame reloads the page last recorded in CurrentURL, so the page the user
            // was viewing reopens under the new project while the menu frame reloads alongside it.
            script += "window.parent.right.location.replace(\"" + Session["CurrentURL"] + "\");\n";
            script += "window.parent.left.location.replace(\"Menu.aspx\");\n";
            script += "//-->\n";
            script += "</SCRIPT>\n";
            this.RegisterClientScriptBlock("drpProject", script);
        }
    }
}
