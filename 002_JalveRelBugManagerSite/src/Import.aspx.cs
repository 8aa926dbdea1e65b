/*
 * Imports bug records from an uploaded XML file into a chosen project. The first request fills the
 * project list and passes the session's UserNo to MyPage.SetPermission. Either button runs
 * btnExec_Click, which saves the upload and reads it into a DataSet with DTD processing prohibited
 * and no resolver. It then hands the first table, the overwrite flag and the selected project ID
 * to Bug.ImportBug, and any exception's message goes to the label.
 */
namespace JalveRel.BugManagerSite {
	using System;
	using System.Data;
	using System.Web;
	using System.Web.SessionState;
	using System.Web.UI;
	using System.Web.UI.WebControls;
	using System.Web.UI.HtmlControls;
	using System.IO;
	using System.Xml;
	using System.Configuration;
	using BugDBObjects;

	/// <summary>
	///		画面描画クラス
	/// </summary>
	public class Import : System.Web.UI.Page
	{
		//***********************
		//コントロール
		//***********************
		protected System.Web.UI.WebControls.Button btnExec;
		protected System.Web.UI.WebControls.Button btnExec2;
		protected System.Web.UI.WebControls.Panel pnlForm;
		protected System.Web.UI.WebControls.CheckBox chkOverwrite;
		protected System.Web.UI.WebControls.DropDownList drpProject;
		protected System.Web.UI.HtmlControls.HtmlInputFile filXml;
		protected System.Web.UI.WebControls.Label lblErrMsg;

		private void Page_Load(object sender, System.EventArgs e)
		{
			// Items.Add appends, so filling the list again on a postback would duplicate the
			// projects.
			if (IsPostBack)
				return;

			lblErrMsg.Visible = false;
			Project	p = new Project();
			p.OpenConnection();
			DataTable	dt = p.GetProjectList(true);
			int	i;
			DataRow	dr;
			for (i = 0; i < dt.Rows.Count; i++) {
				dr = dt.Rows[i];
				// Each item shows the project name and carries its ID, which btnExec_Click later
				// parses as the target project.
				drpProject.Items.Add(new ListItem(dr[PrjColIndex.Name].ToString(), dr[PrjColIndex.ID].ToString()));
			}
			p.CloseConnection();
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
		///デザイナ サポートに必要なメソッドです。このメソッドの内容を 
		///コード エディタで変更しないでください。
		/// </summary>
		private void InitializeComponent()
		{    
			this.btnExec2.Click += new System.EventHandler(this.btnExec_Click);
			this.btnExec.Click += new System.EventHandler(this.btnExec_Click);
			this.Load += new System.EventHandler(this.Page_Load);
		}
		#endregion

		private void btnExec_Click(object sender, System.EventArgs e)
		{
			if (filXml.PostedFile == null)
				return;
			if (filXml.PostedFile.FileName == "") {
				lblErrMsg.Text = "XMLファイル名が入力されていません。";
				lblErrMsg.Visible = true;
				return;
			}
			// The file name is TempPath joined with the session ID, then "_" and the bare upload
			// name. GetFileName drops any client-side folders, and the session prefix keeps two
			// sessions that upload the same name apart.
			string fileName = Path.Combine(ConfigurationSettings.AppSettings["TempPath"], Session.SessionID);
            fileName = fileName + "_"  + Path.GetFileName(filXml.PostedFile.FileName);
			try {
				filXml.PostedFile.SaveAs(fileName);
				DataSet ds = new DataSet();
				XmlReaderSettings settings = new XmlReaderSettings();
				settings.DtdProcessing = DtdProcessing.Prohibit;
				settings.XmlResolver = null;
				using (XmlReader reader = XmlReader.Create(fileName, settings)) {
					ds.ReadXml(reader);
				}
				// Only the first table is imported; a file that yields no tables throws here, and
				// its message is shown.
				DataTable dt = ds.Tables[0];
				Bug	b = new Bug();
				b.ImportBug(dt, chkOverwrite.Checked, int.Parse(drpProject.SelectedItem.Value), My.IsRegistered);
				lblErrMsg.Text = "取込完了。";
			}
			catch(Exception ex) {
				lblErrMsg.Text = ex.Message;
			}
                
			lblErrMsg.Visible = true;
		}

	}
}
