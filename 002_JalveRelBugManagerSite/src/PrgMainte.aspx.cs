/*
 * Maintains the programs of the session's project in a data list that switches rows between
 * display, edit and delete-confirm modes. Item commands are dispatched by name. Each handler sets
 * SelectedIndex and EditItemIndex, fetches the list again and rebinds, because binding happens
 * only on the first load and in these handlers. Adding a line inserts a program with placeholder
 * name and description, then opens the new last row for editing. EditOK saves the name and memo by
 * program ID, and DelOK deletes by project and program ID.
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
	///		PrgMainte の概要の説明です。
	/// </summary>
	public class PrgMainte : System.Web.UI.Page
	{
		protected System.Web.UI.WebControls.Button btnAddLine;
		protected System.Web.UI.WebControls.Button btnAddLine2;
		protected System.Web.UI.HtmlControls.HtmlInputHidden scrllLeft;
		protected System.Web.UI.HtmlControls.HtmlInputHidden scrllTop;
		protected System.Web.UI.WebControls.Panel pnlForm;
		protected System.Web.UI.WebControls.DataList dlstProgram;
		protected System.Web.UI.WebControls.Label lblErrMsg;
	
		private void Page_Load(object sender, System.EventArgs e)
		{
            // The error label is hidden before the postback check, so a message lasts only for the
            // response that set it.
            this.lblErrMsg.Visible = false; 

            if (IsPostBack) return;

            Program prg = new Program();
            DataTable prgTbl = prg.GetProgramList( Int32.Parse(this.Session["ProjectID"].ToString()));
            this.dlstProgram.DataSource = prgTbl;
            this.dlstProgram.DataBind();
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
            this.dlstProgram.ItemCommand += new System.Web.UI.WebControls.DataListCommandEventHandler(this.dlstProgram_ItemCommand);
            this.btnAddLine.Click += new System.EventHandler(this.btnAddLine_Click);
			this.Load += new System.EventHandler(this.Page_Load);

		}
		#endregion


        private void btnAddLine_Click(Object sender, System.EventArgs e)
        {
            Program prg = new Program();
            DataRow prgRow = prg.NewRow(); 
            prgRow[PrgColIndex.ProjectID] = Int32.Parse(Session["ProjectID"].ToString());
            prgRow[PrgColIndex.Name] = "プログラム名";
            prgRow[PrgColIndex.Memo] = "プログラム説明";
            prg.AddProgram(prgRow);
            dlstProgram.EditItemIndex = dlstProgram.Items.Count ;
            // This listing takes an extra 0 argument, and the new program has to be its last row:
            // with 3 programs before the add, the table has 4 rows and row 3 is opened for
            // editing.
            DataTable prgTbl = prg.GetProgramList(Int32.Parse(this.Session["ProjectID"].ToString()),0);
            this.dlstProgram.SelectedIndex = -1;
            this.dlstProgram.EditItemIndex = prgTbl.Rows.Count -1;
            this.dlstProgram.DataSource = prgTbl;
            this.dlstProgram.DataBind();
        }


        /// <summary>
        /// Command names come from the item templates; a name matching none of these branches
        /// leaves the list unchanged.
        /// </summary>
        private void dlstProgram_ItemCommand(Object source,
            System.Web.UI.WebControls.DataListCommandEventArgs e)
        {
            if(e.CommandName == "Edit")
            {
                 this.EditProgram(source, e);
                return;
            }
            if(e.CommandName == "EditCancel")
            {
                 this.CancelEdit(source, e);
                return;
            }
            if(e.CommandName == "EditOK")
            {
                 this.UpdateProgram(source, e);
                return;
            }


             if(e.CommandName == "Delete")
            {
                 this.DelKakunin(source, e);
                return;
            }
            // Cancelling a delete reuses CancelEdit, which clears both selection and edit mode.
            if(e.CommandName == "DelCancel")
            {
                 this.CancelEdit(source, e);
                return;
            }

            if(e.CommandName == "DelOK")
            {
                 this.DeleteProgram(source, e);
                return;
            }
        }
        private void EditProgram(Object source, System.Web.UI.WebControls.DataListCommandEventArgs e)
        {
            Program prg = new Program();
            DataTable prgTbl = prg.GetProgramList(Int32.Parse(Session["ProjectID"].ToString()));
            this.dlstProgram.SelectedIndex = -1;
            // SelectedIndex -1 drops any pending delete confirmation when a row enters edit mode.
            this.dlstProgram.EditItemIndex = e.Item.ItemIndex;
            this.dlstProgram.DataSource = prgTbl;
            this.dlstProgram.DataBind();
        }
        private void CancelEdit(Object source, System.Web.UI.WebControls.DataListCommandEventArgs e)
        {
            Program prg = new Program();
            DataTable prgTbl = prg.GetProgramList(Int32.Parse(Session["ProjectID"].ToString()));
            this.dlstProgram.SelectedIndex = -1;
            this.dlstProgram.EditItemIndex = -1;
            this.dlstProgram.DataSource = prgTbl;
            this.dlstProgram.DataBind();
        }

        private void UpdateProgram(Object source, System.Web.UI.WebControls.DataListCommandEventArgs e)
        {
            // The key is unboxed straight to Int32, so the key column's value has to be a boxed
            // Int32.
            Int32 prgId = (Int32)dlstProgram.DataKeys[e.Item.ItemIndex];
            // The text boxes are found by their template IDs inside the item being edited.
            TextBox txtPrgName = (TextBox)e.Item.FindControl("txtProgramName");
            TextBox txtPrgMemo = (TextBox)e.Item.FindControl("txtProgramMemo");
            try
            {
                Program prg = new Program();

                DataRow prgRow = prg.NewRow();
                prgRow[PrgColIndex.ProjectID] = Int32.Parse(Session["ProjectID"].ToString());
                prgRow[PrgColIndex.ID] = prgId;
                prgRow[PrgColIndex.Name] = txtPrgName.Text;
                prgRow[PrgColIndex.Memo] = txtPrgMemo.Text;
                prg.UpdateProgram(prgRow);

                DataTable prgTbl = prg.GetProgramList( Int32.Parse(Session["ProjectID"].ToString()));
                this.dlstProgram.SelectedIndex = -1;
                this.dlstProgram.EditItemIndex = -1;
                this.dlstProgram.DataSource = prgTbl;
                this.dlstProgram.DataBind();
            }
            catch(Exception ex)
            {
                // On failure the list is not rebound, so the row stays in edit mode with the
                // user's input.
                lblErrMsg.Text = ex.Message;
                lblErrMsg.Visible = true;
            }
        }

        private void DelKakunin(Object source, System.Web.UI.WebControls.DataListCommandEventArgs e)
        {
            Program prg = new Program();
            DataTable prgTbl = prg.GetProgramList( Int32.Parse(this.Session["ProjectID"].ToString()));

            // Selecting the row only marks it for confirmation; nothing is deleted until a DelOK
            // command arrives for it.
            this.dlstProgram.SelectedIndex = e.Item.ItemIndex;
            this.dlstProgram.EditItemIndex = -1;
            this.dlstProgram.DataSource = prgTbl;
            this.dlstProgram.DataBind();
        }

        private void DeleteProgram(Object source, System.Web.UI.WebControls.DataListCommandEventArgs e)
        {
            Program prg = new Program();
            Int32 prgId = (Int32)dlstProgram.DataKeys[e.Item.ItemIndex];

            // Deletion is keyed by project ID together with program ID.
            prg.DeleteProgram( Int32.Parse(this.Session["ProjectID"].ToString()) , prgId);

            DataTable prgTbl = prg.GetProgramList( Int32.Parse(this.Session["ProjectID"].ToString()));
            this.dlstProgram.SelectedIndex = -1;
            this.dlstProgram.EditItemIndex = -1;
            this.dlstProgram.DataSource = prgTbl;
            this.dlstProgram.DataBind();
        }
    }
}
