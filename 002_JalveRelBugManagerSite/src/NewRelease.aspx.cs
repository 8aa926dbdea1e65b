/*
 * Records a new release of a program in the session's project. On the first request, the program
 * dropdown is filled with a whole-project entry (value -1) followed by every program the database
 * returns, and permissions are applied for the session user. Both entry buttons share one handler.
 * It validates the form through ChkInput, builds a release row from the form and session values,
 * saves it, and transfers to the release log page. Both clear buttons reset the form. The version
 * reference button registers a client script, built by a helper for the selected program, in the
 * response.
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
	///		NewRelease の概要の説明です。
	/// </summary>
	public class NewRelease : System.Web.UI.Page
	{
        protected System.Web.UI.WebControls.Button btnClear;
		protected System.Web.UI.WebControls.Label lblErrMsg;
		protected System.Web.UI.WebControls.Button btnEntry;
        protected System.Web.UI.WebControls.Button btnClear2;
        protected System.Web.UI.WebControls.Button btnEntry2;
        protected System.Web.UI.WebControls.TextBox txtComment;
		protected System.Web.UI.WebControls.TextBox txtVersion;
        protected System.Web.UI.WebControls.Button btnRefVersion;
        protected System.Web.UI.WebControls.DropDownList drpProgram;
        protected System.Web.UI.WebControls.Panel pnlForm;
	
		private void Page_Load(object sender, System.EventArgs e)
		{
            // Items are added only on the first request; adding them again on a postback would
            // append duplicates to the list restored from view state.
            if (IsPostBack) return;

            this.lblErrMsg.Visible = false;

            // Index 0 is this whole-project entry, and btnClear_Click returns the selection to it;
            // its value -1 is parsed like any program ID.
            drpProgram.Items.Add(new ListItem("プロジェクト全体", "-1"));
            DataTable ProgramList;
            DataRow listRow;
            int i;
            Program Prg = new Program();
            // The connection is opened before the list is read and closed only after the loop has
            // copied every row into the dropdown.
            Prg.OpenConnection();
            ProgramList = Prg.GetProgramList(Int32.Parse(this.Session["ProjectID"].ToString()), false);
            for (i=0;i<ProgramList.Rows.Count;i++)
            {
                listRow = ProgramList.Rows[i];
                // Item text is "Name(Memo)" and the value is the program ID, so a program named
                // Core with memo Server shows as "Core(Server)".
                drpProgram.Items.Add( new ListItem(listRow[PrgColIndex.Name].ToString() + "(" + listRow[PrgColIndex.Memo].ToString() + ")" ,
                        listRow[PrgColIndex.ID].ToString() ));
            }
            Prg.CloseConnection();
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
            this.btnEntry2.Click += new System.EventHandler(this.btnEntry_Click);
            this.btnClear2.Click += new System.EventHandler(this.btnClear_Click);
            this.btnRefVersion.Click += new System.EventHandler(this.btnRefVersion_Click);
            this.btnEntry.Click += new System.EventHandler(this.btnEntry_Click);
            this.btnClear.Click += new System.EventHandler(this.btnClear_Click);
			this.Load += new System.EventHandler(this.Page_Load);

		}
		#endregion

        /// <summary>
        /// Checks run in order and the first failing check's message is returned; an empty string
        /// means every check passed, which is how btnEntry_Click tells success from failure.
        /// </summary>
        private String ChkInput()
        {
            if( this.drpProgram.SelectedIndex == -1)
                return "プログラムが選択されていません。";

            if ( this.txtVersion.Text == "")
                return "バージョンを入力してください。";

            string str;
            // Limits are counted in bytes of code page 932, where a half-width character takes 1
            // byte and a full-width one 2, so "v1.0" is 4 bytes and eight full-width characters
            // already reach 16.
            System.Text.Encoding encord = System.Text.Encoding.GetEncoding(932);
            
            str = this.txtVersion.Text;
            if( encord.GetByteCount(str) > 16 )
                return "バージョンは１６バイト以内(半角16文字,全角8文字)で入力してください。";

            str = this.txtComment.Text;
            if( encord.GetByteCount(str) > 100 )
                return "コメントは１００バイト以内(半角100文字,全角50文字)で入力してください。";
            return "";
        }
        private void btnEntry_Click(Object sender, System.EventArgs e)
        {
            string msg = ChkInput();
            if ( msg.Length != 0 )
            {
                this.lblErrMsg.Text = msg;       
                this.lblErrMsg.Visible = true;
                return;
            }

            Release rel = new Release();
            DataRow daRow = rel.NewRow();
            // Project and releaser come from the session, and the release date is the server's
            // local time when the button is handled.
            daRow[RelColIndex.ProjectID] = Session["ProjectID"];
            daRow[RelColIndex.ProgramID] = drpProgram.SelectedItem.Value;
            daRow[RelColIndex.Version] = this.txtVersion.Text;
            daRow[RelColIndex.ReleaseDate] = System.DateTime.Now;   
            daRow[RelColIndex.Releaser] = Session["UserNo"];
            if( txtComment.Text.Length > 100 )
                daRow[RelColIndex.Comment] =  txtComment.Text.Substring(0,100);
            else
                daRow[RelColIndex.Comment] =  txtComment.Text;
            // If AddRelease throws, its message is shown and the user stays on this page with the
            // form intact; only a successful save reaches the transfer.
            try
            {
                rel.AddRelease(daRow); 
            }
            catch(Exception ex)
            {
                this.lblErrMsg.Text = ex.Message;       
                this.lblErrMsg.Visible = true;       
                return;
            }
            // Server.Transfer runs ReleaseLog.aspx within the same request, so the browser's
            // address bar still shows this page.
            Server.Transfer("ReleaseLog.aspx");
        }

        private void btnClear_Click(Object sender, System.EventArgs e)
        {
            this.drpProgram.SelectedIndex = 0;
            this.txtVersion.Text = "";
            this.txtComment.Text = "";
            this.lblErrMsg.Visible = false;
        }
        private void btnRefVersion_Click(Object sender, System.EventArgs e)
        {
            // The selected item's value is parsed as the program ID, and the client name of the
            // version box is passed along; the fixed key means a second registration under it in
            // the same request is ignored.
            string OutputStr = My.GetVerListScript(Int32.Parse(this.drpProgram.SelectedItem.Value),"NewRelease.txtVersion","");
            this.RegisterClientScriptBlock("btnRefVersion" , OutputStr);
        }
    }
}
