/*
 * Lets the signed-in user change personal settings: rows per page, the new-window flag, the
 * password and the bug-list columns. btnClear_Click serves as the loader. It reads the user's row
 * into the form and lists the columns from the session value BugListItems as labels. The entry
 * buttons write the edited row back through UpdateUser, copy page size and window flag into the
 * session, and then reload the form. The column choice itself is made in a popup opened by
 * btnSelItems_Click, and the save takes the column list from the session rather than from this
 * form.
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
	///		Option の概要の説明です。
	/// </summary>
	public class Option : System.Web.UI.Page
	{
        protected System.Web.UI.WebControls.Button btnClear;
        protected System.Web.UI.WebControls.Button btnEntry;
        protected System.Web.UI.WebControls.DropDownList drpPageSize;
        protected System.Web.UI.WebControls.CheckBox chkNewWindow;
        protected System.Web.UI.WebControls.Label lblErrMsg;
        protected System.Web.UI.WebControls.Button btnClear2;
        protected System.Web.UI.WebControls.Button btnEntry2;
        protected System.Web.UI.WebControls.TextBox txtPass1;
        protected System.Web.UI.WebControls.TextBox txtPass2;
        protected System.Web.UI.WebControls.Button btnSelItems;
        protected System.Web.UI.WebControls.Panel pnlBugListItems;
	
		private void Page_Load(object sender, System.EventArgs e)
		{
			if (IsPostBack) return;
            this.lblErrMsg.Visible = false;
            // The clear handler is called here so the first display shows the stored settings.
            this.btnClear_Click(sender,e);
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
            this.btnEntry2.Click += new System.EventHandler(this.btnEntry_Click);
            this.btnClear2.Click += new System.EventHandler(this.btnClear_Click);
            this.btnEntry.Click += new System.EventHandler(this.btnEntry_Click);
            this.btnClear.Click += new System.EventHandler(this.btnClear_Click);
            this.btnSelItems.Click += new System.EventHandler(this.btnSelItems_Click);
			this.Load += new System.EventHandler(this.Page_Load);

		}
		#endregion

        private void btnEntry_Click(Object sender, System.EventArgs e)
        {
            User usr = new User();
            // The same session user number keys both the read and the update, so a user can only
            // change their own row here.
            Int32 usrNo = Int32.Parse( this.Session["UserNo"].ToString());        
            DataRow userRow = usr.GetUserInfo(usrNo);
            userRow[UsrColIndex.PageSize] = drpPageSize.SelectedItem.Value;     // ページ行数
            if (chkNewWindow.Checked)                        //  新規ウィンドウ
                userRow[UsrColIndex.NewWindow] = "1";
            else
                userRow[UsrColIndex.NewWindow] = "0";
            // The joined text is empty only when both boxes are empty, and then the stored
            // password stays unchanged; any other input needs both boxes to match exactly.
            if (txtPass1.Text + txtPass2.Text != "")
            {
                if (txtPass1.Text != txtPass2.Text)
                {
                    this.lblErrMsg.Text = "パスワード１と２が異なります";       
                    this.lblErrMsg.Visible = true;       
                    // Page size and window flag are already set on the row, but returning before
                    // UpdateUser means nothing is saved.
                    return;
                }
                userRow[UsrColIndex.Pass] = txtPass1.Text;                  // パスワード
            }
            userRow[UsrColIndex.BugListItems] = Session["BugListItems"];          //  バグ一覧表示項目

            usr.UpdateUser(userRow);

            // セッションの更新
            Session["PageSize"] = userRow[UsrColIndex.PageSize];     
            // The flag is written under the session key NewWindows, and any reader of this setting
            // has to use that exact key.
            Session["NewWindows"] =  userRow[UsrColIndex.NewWindow];      
            // The reload hides the label, so the success text is set only after it.
            this.btnClear_Click(sender, e);

            this.lblErrMsg.Text = "登録しました。";       
            this.lblErrMsg.Visible = true;       
        }

        private void btnClear_Click(Object sender, System.EventArgs e)
        {
            User usr = new User();
            Int32 usrNo = Int32.Parse( this.Session["UserNo"].ToString());        
            DataRow userRow = usr.GetUserInfo(usrNo);
            // A helper selects the dropdown item that matches the stored page size text.
            My.SetListIndex(drpPageSize , userRow[UsrColIndex.PageSize].ToString());
            if (userRow[UsrColIndex.NewWindow].ToString() == "1")                  // 新規ウィンドウ
                chkNewWindow.Checked = true;
            else
                chkNewWindow.Checked = false;

            txtPass1.Text = "";
            txtPass2.Text = "";

            // バグ一覧表示項目
            String items = (String)Session["BugListItems"];   // バグ一覧表示項目
            BugListItems bulItems = new BugListItems(items);
            Int32 lblCnt = 0;
            // Labels created here are not re-created on postbacks that skip this method, so the
            // column list appears only in responses from load, save or clear.
            while(bulItems.HasNext())
            {
                bulItems.Next();
                Label lbl = new Label();
                // A counter suffix gives each label a distinct ID within the panel, for example
                // label0, label1.
                lbl.ID = "label" + lblCnt;
                lbl.Text = bulItems.GetDataField() + " ";
                this.pnlBugListItems.Controls.Add(lbl);
                lblCnt++;
            }

            this.lblErrMsg.Visible = false;
        }

        /// <summary>
        /// The script opens SelBugListItems.aspx in a window named SelBugListItems at the top-left
        /// corner with toolbar off and scrolling and resizing on; it runs when the response loads.
        /// </summary>
        private void btnSelItems_Click(Object sender, System.EventArgs e)
        {
            String str = "<SCRIPT LANGUAGE=\"JavaScript\">\n";
            str += "<!--\n";
            str +=  "window.open(\"SelBugListItems.aspx\"";
            str +=  ",\"SelBugListItems\", \"left=0,top=0,width=screen.width,height=screen.height,toolbar=no,scrollbars=yes,resizable=yes\");\n";
            str += "//-->\n";
            str += "</SCRIPT>\n";               
            this.RegisterClientScriptBlock("btnSelItems" , str);
        }
    }
}
