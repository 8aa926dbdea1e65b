/*
 * Maintains the project list in a data list whose item commands switch rows between display, edit
 * and delete-confirm modes. Each handler sets SelectedIndex and EditItemIndex, fetches the
 * projects again and rebinds. Editing and confirming also register startup scripts that focus a
 * control in the affected row. Saving checks the name for emptiness and byte length before
 * UpdateProject. Adding a line creates a project with a placeholder name and opens it for editing
 * as the last row. The EditProject command opens a user list window for that project.
 */
namespace JalveRel.BugManagerSite
{
	using System;
	using System.Data;
	using System.Web;
	using System.Web.UI;
	using System.Web.UI.WebControls;
	using System.Web.UI.HtmlControls;
    using JalveRel.BugDBObjects;

	/// <summary>
	///		PrjMainte の概要の説明です。
	/// </summary>
	public class PrjMainte : System.Web.UI.Page
	{
		protected System.Web.UI.WebControls.Button btnAddLine;
        protected System.Web.UI.WebControls.Button btnAddLine2;
		protected System.Web.UI.WebControls.Panel pnlForm;
		protected System.Web.UI.WebControls.DataList dlstProject;
		protected System.Web.UI.WebControls.Label lblErrMsg;

		private void Page_Load(object sender, System.EventArgs e)
		{
            // Hiding the label before the postback check limits each message to the response that
            // set it.
            this.lblErrMsg.Visible = false; 

            if (IsPostBack) return;

            Project prj = new Project();
            DataTable prjTbl = prj.GetProjectList();
            this.dlstProject.DataSource = prjTbl;
            this.dlstProject.DataBind();
			MyPage.SetPermission(Int32.Parse(Session["UserNo"].ToString()), this);
		}

		#region Web フォーム デザイナで生成されたコード
		override protected void OnInit(EventArgs e)
		{
			//
			// CODEGEN: この呼び出しは ASP.NET Web フォーム デザイナで必要です。
			//
			InitializeComponent();
			base.OnInit(e);
		}
		
		/// <summary>
		///		デザイナ サポートに必要なメソッドです。このメソッドの内容を
		///		コード エディタで変更しないでください。
		/// </summary>
		private void InitializeComponent()
		{
            this.btnAddLine2.Click += new System.EventHandler(this.btnAddLine_Click);
            this.dlstProject.ItemCommand += new System.Web.UI.WebControls.DataListCommandEventHandler(this.dlstProject_ItemCommand);
            this.btnAddLine.Click += new System.EventHandler(this.btnAddLine_Click);
			this.Load += new System.EventHandler(this.Page_Load);

		}
		#endregion

        private void dlstProject_ItemCommand(Object source,
            System.Web.UI.WebControls.DataListCommandEventArgs e)
        {
            if(e.CommandName == "Edit")
            {
                 this.EditProject(source, e);
                return;
            }
            if(e.CommandName == "EditCancel")
            {
                 this.CancelEdit(source, e);
                return;
            }
            if(e.CommandName == "EditOK")
            {
                 this.UpdateProject(source, e);
                return;
            }

            if(e.CommandName == "Delete")
            {
                 this.DelKakunin(source, e);
                return;
            }
            if(e.CommandName == "DelCancel")
            {
                 this.CancelEdit(source, e);
                return;
            }

            if(e.CommandName == "DelOK")
            {
                 this.DeleteProject(source, e);
                return;
            }

            // This command name does not edit the row; it opens the user list for the project.
            if(e.CommandName == "EditProject")
            {
                 this.EditUser(source, e);
                return;
            }
        }
    

        private void EditProject(Object source, System.Web.UI.WebControls.DataListCommandEventArgs e)
        {
            Project prj = new Project();

            this.dlstProject.SelectedIndex = -1;
            this.dlstProject.EditItemIndex = e.Item.ItemIndex;
            this.dlstProject.DataSource = prj.GetProjectList();
            this.dlstProject.DataBind();
            // The client ID is built from ItemIndex + 1, so item 0 targets
            // 'dlstProject:_ctl1:txtProjectName'.
            RegisterStartupScript("startup", "<script language='JavaScript'>document.getElementById('dlstProject:_ctl" + (e.Item.ItemIndex+1) + ":txtProjectName').focus();</script>");
        }
        private void CancelEdit(Object source, System.Web.UI.WebControls.DataListCommandEventArgs e)
        {
            Project prj = new Project();
            this.dlstProject.SelectedIndex = -1;
            this.dlstProject.EditItemIndex = -1;
            this.dlstProject.DataSource = prj.GetProjectList();
            this.dlstProject.DataBind();
        }

        private void UpdateProject(Object source, System.Web.UI.WebControls.DataListCommandEventArgs e)
        {
            Project prj = new Project();
            DataRow prjRow = prj.NewRow();
            // The project ID is taken from the row's data key as text.
            prjRow[PrjColIndex.ID] = dlstProject.DataKeys[e.Item.ItemIndex].ToString() ;
            TextBox txtPrjName = (TextBox)e.Item.FindControl("txtProjectName");
            string Msg="";
            // An empty name has zero bytes, so at most one of the two messages can apply.
            if( txtPrjName.Text == "" )
               Msg = "プロジェクト名を入力してください。";

            // The limit is counted in bytes of code page 932: 32 full-width characters make 64
            // bytes and pass, while 33 make 66 and are rejected.
            System.Text.Encoding encord = System.Text.Encoding.GetEncoding(932);
            string str = txtPrjName.Text;
            if( encord.GetByteCount(str) > 64 )
                Msg = "プロジェクト名は６４バイト以内(半角64文字,全角32文字)で入力してください。";
            if( Msg != "" )
            {
               lblErrMsg.Text = Msg;
               lblErrMsg.Visible = true;
               // Returning without rebinding keeps the row in edit mode with the entered name.
               return;
            }
            // The row carries only ID and name into UpdateProject.
            prjRow[PrjColIndex.Name] = txtPrjName.Text;
            prj.UpdateProject(prjRow);

            this.dlstProject.SelectedIndex = -1;
            this.dlstProject.EditItemIndex = -1;
            this.dlstProject.DataSource = prj.GetProjectList();
            this.dlstProject.DataBind();
        }

        private void DelKakunin(Object source, System.Web.UI.WebControls.DataListCommandEventArgs e)
        {
            Project prj = new Project();
            this.dlstProject.SelectedIndex = e.Item.ItemIndex;
            this.dlstProject.EditItemIndex = -1;
            this.dlstProject.DataSource = prj.GetProjectList();
            this.dlstProject.DataBind();
            // This ID uses underscores and the control Linkbutton9, so item 2 targets
            // 'dlstProject__ctl3_Linkbutton9'.
            RegisterStartupScript("startup", "<script language='JavaScript'>document.getElementById('dlstProject__ctl" + (e.Item.ItemIndex+1) + "_Linkbutton9').focus();</script>");
        }

        private void DeleteProject(Object source, System.Web.UI.WebControls.DataListCommandEventArgs e)
        {
            Project prj = new Project();
            // The key is parsed from its text form, so any key type that prints as an integer
            // works here.
            Int32 prjId = Int32.Parse( dlstProject.DataKeys[e.Item.ItemIndex].ToString() );

            prj.DeleteProject(prjId);

            this.dlstProject.SelectedIndex = -1;
            this.dlstProject.EditItemIndex = -1;
            this.dlstProject.DataSource = prj.GetProjectList();
            this.dlstProject.DataBind();
        }

        private void btnAddLine_Click(Object sender, System.EventArgs e)
        {
            Project prj = new Project();
            DataRow prjRow = prj.NewRow();
            prjRow[PrjColIndex.Name] = "新しいプロジェクト";
            prj.AddProject(prjRow);
            // The new project has to be the last row of this listing: with 5 rows, EditItemIndex
            // becomes 4.
            DataTable prjTbl = prj.GetProjectList(0);
            this.dlstProject.SelectedIndex = -1;
            this.dlstProject.EditItemIndex = prjTbl.Rows.Count -1;
            this.dlstProject.DataSource = prjTbl;
            this.dlstProject.DataBind();
            // Rows.Count equals the last row's ItemIndex + 1, which matches the numbering in
            // EditProject: 5 rows give _ctl5.
            RegisterStartupScript("startup", "<script language='JavaScript'>document.getElementById('dlstProject:_ctl" + prjTbl.Rows.Count + ":txtProjectName').focus();</script>");
        }

        private void EditUser(Object source, System.Web.UI.WebControls.DataListCommandEventArgs e)
        {
            // The project name is read from the label in the row's display template.
            Label lblPrjName = (Label)e.Item.FindControl("lblProjectName");

            Int32 PrjID = Int32.Parse(dlstProject.DataKeys[e.Item.ItemIndex].ToString());
            string Param = "<SCRIPT LANGUAGE=\"JavaScript\">\n";
            Param += "<!--\n";
            Param +=  "window.open(\"UserList.aspx";
            Param +=  "?PrjID=" + PrjID;
            // The name is URL-encoded so spaces and full-width characters survive in the query
            // string; the ID is an integer and needs no encoding.
            Param +=  "&PrjName=" + Server.UrlEncode(lblPrjName.Text) + "\"";
            // The window is named VerSelect and sized 600 by 300 at the top-left corner.
            Param +=  ", \"VerSelect\", \"left=0,top=0,width=600,height=300\");\n";
            Param += "//-->\n";
            Param += "</SCRIPT>\n";               
            this.RegisterClientScriptBlock("txtEditUser" , Param);
	
        }		
    }
}
