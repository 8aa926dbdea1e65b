/*
 * Edits permission sets. A dropdown lists the permission IDs, and a data list shows one row per
 * form for the chosen ID, each row with a radio choice. Changing the dropdown or pressing cancel
 * reloads the name and rows through DispData. The OK buttons send one update per list row,
 * carrying the shared name, the ID, the row's form key and the chosen radio position. The first
 * display loads ID 1.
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
	///		PmsMainte の概要の説明です。
	/// </summary>
	public class PmsMainte : System.Web.UI.Page
	{
		protected System.Web.UI.WebControls.Label lblErrMsg;
		protected System.Web.UI.WebControls.Button btnCancel;
		protected System.Web.UI.WebControls.Button btnOK;
		protected System.Web.UI.WebControls.Button btnCancel2;
		protected System.Web.UI.WebControls.Panel pnlForm;
        protected System.Web.UI.WebControls.DataList dlstPms;
        protected System.Web.UI.WebControls.TextBox txtPmsName;
		protected System.Web.UI.WebControls.DropDownList drpPmsID;
        protected System.Web.UI.WebControls.Button btnOK2;
	
		private void Page_Load(object sender, System.EventArgs e)
		{
            if (IsPostBack) return;

            this.lblErrMsg.Visible = false;
            Permission pms = new Permission();

            DataTable pmsTbl = pms.GetPmsID();
            for (Int32 i=0; i<pmsTbl.Rows.Count;i++ )
            {
                // Text and value are both the permission_id value, so SelectedItem.Value and
                // SelectedItem.ToString() both give the ID.
                drpPmsID.Items.Add( new ListItem( pmsTbl.Rows[i]["permission_id"].ToString()  ));
            }

            // ID 1 is loaded directly, whatever item the dropdown has selected.
            DispData(1);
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
            this.btnOK.Click += new System.EventHandler(this.btnOK_Click);
            this.btnCancel.Click += new System.EventHandler(this.btnCancel_Click);
            this.drpPmsID.SelectedIndexChanged += new System.EventHandler(this.drpPmsID_SelectedIndexChanged);
            this.btnOK2.Click += new System.EventHandler(this.btnOK_Click);
            this.btnCancel2.Click += new System.EventHandler(this.btnCancel_Click);
			this.Load += new System.EventHandler(this.Page_Load);
		}
		#endregion

		private void  drpPmsID_SelectedIndexChanged(object sender, System.EventArgs e)
		{
            DispData(Int32.Parse(this.drpPmsID.SelectedItem.Value));
		}
        private void DispData(Int32 pmsID)
        {
            Permission pms = new Permission();
            // The name box takes the first row's name; every row binds to the list, and an empty
            // table clears the name and the list.
            DataTable pmsTbl = pms.GetPmsHead(pmsID);
            if (pmsTbl.Rows.Count > 0)
            {
                this.txtPmsName.Text = pmsTbl.Rows[0][PmsHeadColIndex.PermissionName].ToString();
            }
            else
                this.txtPmsName.Text = "";
            this.dlstPms.DataSource = pmsTbl;
            this.dlstPms.DataBind();
            this.lblErrMsg.Visible = false;
        }
        private void btnOK_Click(Object sender, System.EventArgs e)
        {
            Permission pms = new Permission();
            // One row object is reused for every list row, with each field overwritten before its
            // UpdatePms call.
            DataRow datRow = pms.NewRow();
            // The success text is set first; an exception replaces it and ends the loop, so rows
            // before the failing one stay saved and later rows are not sent.
            this.lblErrMsg.Text = "登録しました。";       
            this.lblErrMsg.Visible = true;       
            for (Int32 i=0;i<this.dlstPms.Items.Count;i++)
            {
                datRow[PmsHeadColIndex.PermissionName] = this.txtPmsName.Text;
                datRow[PmsHeadColIndex.PermissionID] = Int32.Parse(drpPmsID.SelectedItem.ToString());
                // DataKeys at the same index gives the form key of the list row being saved.
                datRow[PmsHeadColIndex.FormID] = dlstPms.DataKeys[i].ToString();
                RadioButtonList rdoPermission = (RadioButtonList)this.dlstPms.Items[i].FindControl("rdoPermission");
                // The position of the chosen radio option is stored, so the first option stores 0,
                // and no choice stores -1.
                datRow[PmsHeadColIndex.Enabled] = rdoPermission.SelectedIndex;
                try
                {
                    pms.UpdatePms(datRow);
                }
                catch(Exception ex)
                {
                    this.lblErrMsg.Text = ex.Message;       
                    break;
                }
            }
        }

        private void btnCancel_Click(Object sender, System.EventArgs e)
        {
            DispData(Int32.Parse(this.drpPmsID.SelectedItem.Value));
        }

    }
}
