using System;
using System.Configuration;
using System.Data;
using System.Web;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using JalveRel.BugDBObjects;

namespace JalveRel.BugManagerSite
{
	/// <summary>
	/// AddBug の概要の説明です。
	/// </summary>
	public class AddBug : System.Web.UI.Page
	{
		protected System.Web.UI.WebControls.Button btnClear;
		protected System.Web.UI.WebControls.Button btnEntry;
		protected System.Web.UI.WebControls.Label lblErrMsg;
		protected System.Web.UI.WebControls.Button btnEntry2;
		protected System.Web.UI.WebControls.Button btnClear2;
		protected System.Web.UI.WebControls.Calendar calDeadline;
		protected System.Web.UI.WebControls.ListBox lstAttachment;
		protected System.Web.UI.WebControls.Button btnEditAttach;
		protected System.Web.UI.WebControls.DropDownList drpCarer;
		protected System.Web.UI.WebControls.TextBox txtRelationBug;
		protected System.Web.UI.WebControls.DropDownList drpPriority;
		protected System.Web.UI.WebControls.TextBox txtDetail;
		protected System.Web.UI.WebControls.TextBox txtSummary;
		protected System.Web.UI.WebControls.TextBox txtComponent;
		protected System.Web.UI.WebControls.Button btnRefComponent;
		protected System.Web.UI.WebControls.TextBox txtVersion;
		protected System.Web.UI.WebControls.Button btnRefVersion;
		protected System.Web.UI.WebControls.DropDownList drpProgram;
		protected System.Web.UI.WebControls.Panel pnlForm;

		private void Page_Load(object sender, System.EventArgs e)
		{
			if (IsPostBack)
			{
				return;
			}
			lblErrMsg.Visible = false;

			// プログラム
			DataTable dtbl;
			DataRow drw;
			Program prg = new Program();
			prg.OpenConnection();
			dtbl = prg.GetProgramList(int.Parse(Session["ProjectID"].ToString()));
			for (int i=0; i<dtbl.Rows.Count; i++)
			{
				drw = dtbl.Rows[i];
				drpProgram.Items.Add(new ListItem(drw[2].ToString() + "(" + drw[3].ToString() + ")", drw[1].ToString()));
			}
			prg.CloseConnection();

			// 重要度
			Priority pri = new Priority();
			pri.OpenConnection();
			dtbl = pri.GetPriorityList();
			for (int i=0; i<dtbl.Rows.Count; i++)
			{
				drw = dtbl.Rows[i];
				drpPriority.Items.Add(new ListItem(drw[1].ToString() + "(" + drw[2].ToString() + ")", drw[0].ToString()));
			}
			pri.CloseConnection();

			// 対処者
			JalveRel.BugDBObjects.User usr = new JalveRel.BugDBObjects.User();
			usr.OpenConnection();
			dtbl = usr.GetUserList(int.Parse(Session["ProjectID"].ToString()), true);
			for (int i=0; i<dtbl.Rows.Count; i++)
			{
				drw = dtbl.Rows[i];
				drpCarer.Items.Add(new ListItem(drw[3].ToString(), drw[0].ToString()));
			}
			usr.CloseConnection();

			if (Context.Handler is AttachFile)
			{
				AttachFile af = (JalveRel.BugManagerSite.AttachFile)Context.Handler;

				drw = af.BugInfo;
				My.SetListIndex(drpProgram, drw[3].ToString());
				txtVersion.Text = drw[6].ToString();
				txtComponent.Text = drw[7].ToString();
				txtSummary.Text = drw[8].ToString();
				txtDetail.Text = drw[9].ToString();
				My.SetListIndex(drpPriority, drw[14].ToString());
				txtRelationBug.Text = drw[16].ToString();
				My.SetListIndex(drpCarer, drw[17].ToString());
				if (drw[28].ToString() != "")
				{
					calDeadline.SelectedDate = (System.DateTime)drw[28];
				}

				dtbl = af.AttachInfo;
				for (int i=0; i<dtbl.Rows.Count; i++)
				{
					drw = dtbl.Rows[i];
					lstAttachment.Items.Add(new ListItem(drw[3].ToString(), My.AttachRow2Str(drw)));
				}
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
		/// デザイナ サポートに必要なメソッドです。このメソッドの内容を
		/// コード エディタで変更しないでください。
		/// </summary>
		private void InitializeComponent()
		{    
			this.btnEntry2.Click += new System.EventHandler(this.btnEntry_Click);
			this.btnClear2.Click += new System.EventHandler(this.btnClear_Click);
			this.btnRefVersion.Click += new System.EventHandler(this.btnRefVersion_Click);
			this.btnRefComponent.Click += new System.EventHandler(this.btnRefVersion_Click);
			this.btnEditAttach.Click += new System.EventHandler(this.btnEditAttach_Click);
			this.btnEntry.Click += new System.EventHandler(this.btnEntry_Click);
			this.btnClear.Click += new System.EventHandler(this.btnClear_Click);
			this.Load += new System.EventHandler(this.Page_Load);

		}
		#endregion

		private void btnEntry_Click(object sender, System.EventArgs e)
		{
			DataRow drw = BugInfo;

			Bug bug = new Bug();

			if (! My.IsRegistered)
			{
				if (bug.GetNewBugID(int.Parse(Session["ProjectID"].ToString())) > 100)
				{
					lblErrMsg.Text = "ライセンス未登録のため、これ以上登録できません。";
					lblErrMsg.Visible = true;
					return;
				}
			}

			int bugid;
			try
			{
				bug.OpenConnection();
				bugid = bug.AddBug(drw);
				bug.CloseConnection();
			}
			catch (BugDBException ex)
			{
				bug.CloseConnection();
				lblErrMsg.Text = ex.Message;
				lblErrMsg.Visible = true;
				return;
			}

			Attachment att = new Attachment();
			DataTable dtblAttach = new DataTable();
			att.AddColumns(dtblAttach);
			for (int i=0; i<lstAttachment.Items.Count; i++)
			{
				drw = dtblAttach.NewRow();
				drw[0] = Session["ProjectID"];
				drw[1] = bugid;
				drw[3] = lstAttachment.Items[i].Text;
				DataRow drwAttach = My.Str2AttachRow(lstAttachment.Items[i].Value);
				drw[4] = drwAttach[4];
				drw[5] = drwAttach[5];
				dtblAttach.Rows.Add(drw);
			}

			try
			{
				att.OpenConnection();
				att.AddAttachment(dtblAttach);
				att.CloseConnection();
				// ファイルを削除
				for (int i=0; i<dtblAttach.Rows.Count; i++)
				{
					if (dtblAttach.Rows[i][5].ToString() != "" && IsTempFile(dtblAttach.Rows[i][5].ToString()))
					{
						System.IO.File.Delete(dtblAttach.Rows[i][5].ToString());
					}
				}
			}
			catch (BugDBException ex)
			{
				att.CloseConnection();
				lblErrMsg.Text = ex.Message;
				lblErrMsg.Visible = true;
				return;
			}

			Server.Transfer("AddBugResult.aspx");
		}

		private void btnEditAttach_Click(object sender, System.EventArgs e)
		{
			Server.Transfer("AttachFile.aspx");
		}

		private void btnClear_Click(object sender, System.EventArgs e)
		{
			drpProgram.SelectedIndex = 0;
			txtVersion.Text = "";
			txtComponent.Text = "";
			txtSummary.Text = "";
			txtDetail.Text = "";
			drpPriority.SelectedIndex = 0;
			txtRelationBug.Text = "";
			drpCarer.SelectedIndex = 0;
			calDeadline.SelectedDate = System.DateTime.MinValue;

			// 添付ファイルをクリア
			for (int i=0; i<lstAttachment.Items.Count; i++)
			{
				DataRow drw = My.Str2AttachRow(lstAttachment.Items[i].Value);
				string physicalname = drw[5].ToString();
				if (physicalname != "" && IsTempFile(physicalname))
				{
					System.IO.File.Delete(physicalname);
				}
			}
			lstAttachment.Items.Clear();

			lblErrMsg.Visible = false;
		}

		private static bool IsTempFile(string path)
		{
			string baseDir = ConfigurationSettings.AppSettings["TempPath"];
			string root = System.IO.Path.GetFullPath((baseDir == null || baseDir == "") ? "." : baseDir);
			if (!root.EndsWith(System.IO.Path.DirectorySeparatorChar.ToString()))
			{
				root = root + System.IO.Path.DirectorySeparatorChar;
			}
			string full = System.IO.Path.GetFullPath(path);
			return full.ToLower().StartsWith(root.ToLower());
		}

		private void btnRefVersion_Click(object sender, System.EventArgs e)
		{
			string script = My.GetVerListScript(int.Parse(drpProgram.SelectedItem.Value), "AddBug.txtVersion", "AddBug.txtComponent");
			RegisterClientScriptBlock("btnRefVersion", script);
		}

		/// <summary>
		/// バグ登録画面で入力したデータを格納したDataRowを返します。
		/// </summary>
		public DataRow BugInfo
		{
			get
			{
				JalveRel.BugDBObjects.Bug bug = new JalveRel.BugDBObjects.Bug();
				DataRow drw = bug.NewRow();
				drw[0] = Session["ProjectID"];
				drw[3] = drpProgram.SelectedItem.Value;
				drw[4] = drpProgram.SelectedItem.Text;
				drw[6] = txtVersion.Text;
				drw[7] = txtComponent.Text;
				drw[8] = txtSummary.Text;
				if (txtDetail.Text.Length > 1000)
				{
					drw[9] = txtDetail.Text.Substring(0, 1000);
				}
				else
				{
					drw[9] = txtDetail.Text;
				}
				drw[14] = drpPriority.SelectedItem.Value;
				drw[15] = drpPriority.SelectedItem.Text;
				drw[16] = txtRelationBug.Text;
				drw[17] = drpCarer.SelectedItem.Value;
				drw[18] = drpCarer.SelectedItem.Text;
				drw[10] = Session["UserNo"];
				if (calDeadline.SelectedDate != System.DateTime.MinValue)
				{
					drw[28] = calDeadline.SelectedDate;
				}
				return drw;
			}
		}

		/// <summary>
		/// バグ登録画面で入力した添付情報を格納したDataTableを返します。
		/// </summary>
		public DataTable AttachInfo
		{
			get
			{
				Attachment att = new Attachment();
				DataTable dtbl = new DataTable();
				att.AddColumns(dtbl);
				for (int i=0; i<lstAttachment.Items.Count; i++)
				{
					DataRow drw;
					drw = dtbl.NewRow();
					drw[3] = lstAttachment.Items[i].Text;
					DataRow drwAttach = My.Str2AttachRow(lstAttachment.Items[i].Value);
					drw[4] = drwAttach[4];
					drw[5] = drwAttach[5];
					dtbl.Rows.Add(drw);
				}
				return dtbl;
			}
		}

		public string Version
		{
			set
			{
				txtVersion.Text = value;
			}
		}
	}
}
